/*
 * Runs grid path searches as Unity jobs, turning PathRequest values into sequences of PathNode.
 * Each search works inside a JobContainer of native buffers: an open heap and a closed map, plus
 * Points, Segments and Success arrays that hold each request's path and flag. With caching on, one
 * persistent container per processor core is built once and reused by every call, and paths come
 * back as NativeSlice views into it. Without caching, each call allocates TempJob containers,
 * copies the results into managed arrays and disposes the containers.
 */
using System.Collections.Generic;

namespace Fennelia.Pathfinding.Internal
{
	using Unity.Collections;
	using Unity.Jobs;
	using Unity.Mathematics;
	using UnityEngine;
	using System;
	using Fennelia.Pathfinding.Internal.Jobs;

    internal class PointsInPath
	{
		/// <summary>
		/// Points holds ResultLimit * MaxChunkSize = 16384 nodes per container; Segments and
		/// Success hold ResultLimit entries, far more than one chunk's requests.
		/// </summary>
		private const int ResultLimit = 1024;
		private const int IterationLimit = 4096;
		private const int MaxChunkSize = 16;

		private readonly float _squareHeuristicDistanceMultiplier = 1f;

		
		private NativeArray<Neighbor> _neighbours;
		private int _traversableElevation;
		private bool _useCache = false;
		private readonly bool _useSquareHeuristic = false;
		
		private JobContainer[] _jobContainers;

		private bool _haveBeenDisposed;

		public PointsInPath(Neighbor[] neighbours, int2 maxDimensions, int traversableElevation, bool useCache, bool useSquareHeuristic, float squareHeuristicDistanceMultiplier = 1f)
		{
			// Neighbour offsets are copied into one persistent native array that every job
			// scheduled by this instance reads.
			_neighbours = new NativeArray<Neighbor>(neighbours.Length, Allocator.Persistent);
			_neighbours.CopyFrom(neighbours);
			_traversableElevation = traversableElevation;
			_useCache = useCache;
			_useSquareHeuristic = useSquareHeuristic;
			_squareHeuristicDistanceMultiplier = squareHeuristicDistanceMultiplier;
			
			if (_useCache)
			{
				// One container per core lets Multiple keep that many jobs in flight; Open and
				// Closed get capacity maxDimensions.x * maxDimensions.y, e.g. 4096 for 64 x 64.
				_jobContainers = new JobContainer[SystemInfo.processorCount];

				for (int i = 0; i < _jobContainers.Length; i++)
				{
					_jobContainers[i] = CreateContainer(maxDimensions, Allocator.Persistent);
				}
			}
		}
		
		private JobContainer CreateContainer(int2 maxDimensions, Allocator allocator)
		{
			return new JobContainer
			{
				Requests = new NativeArray<PathRequest>(MaxChunkSize, allocator),
				Open = new NativeBinaryHeap<Node>(maxDimensions.x * maxDimensions.y, allocator),
				Closed = new NativeParallelHashMap<int2, Node>(maxDimensions.x * maxDimensions.y, allocator),
				Points = new NativeArray<PathNode>(ResultLimit * MaxChunkSize, allocator),
				Segments = new NativeArray<int2>(ResultLimit, allocator),
				Success = new NativeArray<bool>(ResultLimit, allocator),
				DebugList = new NativeList<Node>(0, allocator)
			};
		}

		public IEnumerable<PathNode> Single(PathRequest request, PathfinderCache cache)
		{
			// Cached mode always uses container 0, so a slice returned by an earlier Single or
			// Debug call views buffers that this call reuses.
			JobContainer container = _useCache ? _jobContainers[0] : CreateContainer(cache.Dimensions, Allocator.TempJob);

			// After Dispose this returns an empty array, freeing an uncached temporary container
			// first.
			if (!container.isValid && !_neighbours.IsCreated || _haveBeenDisposed)
			{
				if (!_useCache)
					container.Dispose();

				return new PathNode[0];
			}

			// Resets the heap, closed map and debug list left from the previous search in this
			// container.
			container.Clear();
			container.Requests[0] = request;

			PointsInPathJob job = new PointsInPathJob
			{
				RequestCount = 1,
				Requests = container.Requests,
				UseSquareHeuristic = _useSquareHeuristic,
				SquareHeuristicDistanceMultiplier = _squareHeuristicDistanceMultiplier,
				Container = new PathfinderJobContainer
				{
					IterationLimit = IterationLimit,
					TraversableElevation = _traversableElevation,
					Neighbours = _neighbours,
					Cache = cache,
					Open = container.Open,
					Closed = container.Closed,
					Points = container.Points,
					Segments = container.Segments,
					Success = container.Success,
					DebugEnabled = false,
					DebugList = container.DebugList
				}
			};

			// Scheduling and then completing at once makes the call synchronous, so the buffers
			// are read only after the job ends.
			container.Handle = job.Schedule();
			container.Handle.Complete();

			if (!container.Success[0])
			{
				if (!_useCache)
					container.Dispose();

				return Array.Empty<PathNode>();
			}

			// Segment x is the start index in Points and y the count, e.g. (32, 7) selects
			// Points[32..38].
			int2 segment = container.Segments[0];
			var result = container.Points.Slice(segment.x, segment.y);

			// The slice views the container's memory, so it is copied before an uncached container
			// is disposed.
			if (!_useCache)
			{
				var copiedPoints = result.ToArray();
				container.Dispose();

				return copiedPoints;
			}

			return result;
		}

		public List<IEnumerable<PathNode>> Multiple(PathRequest[] requests, PathfinderCache cache)
		{
			// Example: 100 requests on 8 cores give 100 / 8 = 12.5, so chunks of 13. Small counts
			// are raised to 8 and large ones capped at MaxChunkSize.
			int chunkMaxSize = math.min(MaxChunkSize, math.max(8, (int)math.ceil(requests.Length / (float)SystemInfo.processorCount)));
			List<ArraySegment<PathRequest>> chunks = requests.AsChunks(chunkMaxSize);
			// Containers whose jobs are scheduled but not yet harvested; never more than
			// processorCount, which keeps _jobContainers[containers.Count] in range.
			List<JobContainer> containers = new List<JobContainer>();
			List<IEnumerable<PathNode>> results = new List<IEnumerable<PathNode>>();

			foreach (ArraySegment<PathRequest> chunk in chunks)
			{
				JobContainer container = _useCache ? _jobContainers[containers.Count] : CreateContainer(cache.Dimensions, Allocator.TempJob);

				// A chunk skipped here adds no entries to results.
				if (!container.isValid || !_neighbours.IsCreated || _haveBeenDisposed)
				{
					if (!_useCache)
						container.Dispose();

					continue;
				}

				container.Clear();

				// RequestCount and Handle are set on this local struct copy, and the copy added to
				// containers carries them while sharing the same native buffers.
				container.RequestCount = 0;

				foreach (var request in chunk)
				{
					container.Requests[container.RequestCount] = request;
					container.RequestCount++;
				}

				PointsInPathJob job = new PointsInPathJob
				{
					RequestCount = container.RequestCount,
					Requests = container.Requests,
					UseSquareHeuristic = _useSquareHeuristic,
					SquareHeuristicDistanceMultiplier = _squareHeuristicDistanceMultiplier,
					Container = new PathfinderJobContainer
					{
						IterationLimit = IterationLimit,
						TraversableElevation = _traversableElevation,
						Neighbours = _neighbours,
						Cache = cache,
						Open = container.Open,
						Closed = container.Closed,
						Points = container.Points,
						Segments = container.Segments,
						Success = container.Success,
						DebugEnabled = false,
						DebugList = container.DebugList
					}
				};

				container.Handle = job.Schedule();
				containers.Add(container);

				// Jobs run in parallel until one per core is scheduled; then all are completed and
				// harvested in scheduling order, so entries follow request order.
				if (containers.Count < SystemInfo.processorCount)
				{
					continue;
				}

				foreach (JobContainer cont in containers)
				{
					cont.Handle.Complete();

					for (int i = 0; i < cont.RequestCount; i++)
					{
						if (!cont.Success[i])
						{
							results.Add(Array.Empty<PathNode>());
							continue;
						}

						int2 segment = cont.Segments[i];
						var result = cont.Points.Slice(segment.x, segment.y);

						// A later batch of this call reuses these containers, so their results are copied
						// out unless this batch is the last.
						if (_useCache && chunk.Offset + chunk.Count == requests.Length)
						{
							results.Add(result);
						}
						else
						{
							results.Add(result.ToArray());
						}
					}

					if (!_useCache)
					{
						cont.Dispose();
					}
				}

				// Emptying the list lets the next chunk start again at cached container 0.
				containers.Clear();
			}

			// Completes jobs still pending after the loop; as the final batch, cached slices are
			// returned uncopied.
			foreach (JobContainer cont in containers)
			{
				cont.Handle.Complete();

				for (int i = 0; i < cont.RequestCount; i++)
				{
					if (!cont.Success[i])
					{
						results.Add(Array.Empty<PathNode>());
						continue;
					}

					int2 segment = cont.Segments[i];
					var result = cont.Points.Slice(segment.x, segment.y);

					if (_useCache)
					{
						results.Add(result);
					}
					else
					{
						results.Add(result.ToArray());
					}
				}

				if (!_useCache)
				{
					cont.Dispose();
				}
			}

			return results;
		}
		
		/// <summary>
		/// Same search as Single but with DebugEnabled set; returns the path together with the
		/// DebugList contents as traveledNodes, or default after Dispose.
		/// </summary>
		public DebugResult Debug(PathRequest request, PathfinderCache cache)
		{
			JobContainer container = _useCache ? _jobContainers[0] : CreateContainer(cache.Dimensions, Allocator.TempJob);
			
			if (!container.isValid || !_neighbours.IsCreated || _haveBeenDisposed)
			{
				if (!_useCache)
					container.Dispose();

				return default;
			}

			container.Clear();
			container.Requests[0] = request;

			PointsInPathJob job = new PointsInPathJob
			{
				RequestCount = 1,
				Requests = container.Requests,
				UseSquareHeuristic = _useSquareHeuristic,
				SquareHeuristicDistanceMultiplier = _squareHeuristicDistanceMultiplier,
				Container = new PathfinderJobContainer
				{
					IterationLimit = IterationLimit,
					TraversableElevation = _traversableElevation,
					Neighbours = _neighbours,
					Cache = cache,
					Open = container.Open,
					Closed = container.Closed,
					Points = container.Points,
					Segments = container.Segments,
					Success = container.Success,
					DebugEnabled = true,
					DebugList = container.DebugList
				}
			};

			container.Handle = job.Schedule();
			container.Handle.Complete();

			// DebugList is copied before the success check, so a failed search still reports its
			// recorded nodes.
			var nodes = container.DebugList.ToArray();
			
			if (!container.Success[0])
			{
				if (!_useCache)
					container.Dispose();
				
				return new DebugResult
				{
					path = new PathNode[0],
					traveledNodes = nodes
				};
			}

			int2 segment = container.Segments[0];
			NativeSlice<PathNode> result = container.Points.Slice(segment.x, segment.y);
			// The path is copied even in cached mode, so a DebugResult never views container
			// memory.
			var path = result.ToArray();

			if (!_useCache)
				container.Dispose();
			
			return new DebugResult
			{
				path = path,
				traveledNodes = nodes
			};
		}
		
		/// <summary>
		/// Frees the neighbour array and every cached container, then sets the flag that makes
		/// later calls return empty results.
		/// </summary>
		public void Dispose()
		{
			_neighbours.Dispose();

			if (_useCache)
			{
				for (int i = 0; i < _jobContainers.Length; i++)
				{
					_jobContainers[i].Dispose();
				}
			}
			
			_haveBeenDisposed = true;
		}
		
		/// <summary>
		/// One search's native working set plus its job handle; struct copies share the same native
		/// buffers.
		/// </summary>
		private struct JobContainer : IDisposable
		{
			public int RequestCount;
			public JobHandle Handle;
			public NativeArray<PathRequest> Requests;
			public NativeBinaryHeap<Node> Open;
			public NativeParallelHashMap<int2, Node> Closed;
			public NativeArray<PathNode> Points;
			public NativeArray<int2> Segments;
			public NativeArray<bool> Success;
			public NativeList<Node> DebugList;
			
			/// <summary>
			/// Dispose on an array element changes that element in place, so cached containers read
			/// from _jobContainers afterwards report isValid as false.
			/// </summary>
			private bool _haveBeenDisposed;

			public void Dispose()
			{
				Requests.Dispose();
				Open.Dispose();
				Closed.Dispose();
				Points.Dispose();
				Segments.Dispose();
				Success.Dispose();
				DebugList.Dispose();
				
				_haveBeenDisposed = true;
			}
			
			public bool isValid => !_haveBeenDisposed;
			
			/// <summary>
			/// Points, Segments and Success are left as they are.
			/// </summary>
			public void Clear()
			{
				Open.Reset();
				Closed.Clear();
				DebugList.Clear();
			}
		}
    }
}

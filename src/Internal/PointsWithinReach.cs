/*
 * Runs PointsWithinReachJob searches for ReachRequest values, using the same container layout,
 * caching scheme and per-core batching as path searches. Each request's nodes occupy a segment of
 * the container's Points buffer, given as start index and count. Single and Multiple return one
 * slice or copied array per request. MultipleNative instead packs every result into one
 * NativePathfinderResult, so callers never hold views into the container buffers.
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

	internal class PointsWithinReach
	{
		private const int ResultLimit = 1024;
		private const int IterationLimit = 4096;
		/// <summary>
		/// With up to 256 requests per container, Points holds ResultLimit * MaxChunkSize = 262144
		/// nodes, while Segments has ResultLimit entries.
		/// </summary>
		private const int MaxChunkSize = 256;
		
		private NativeArray<Neighbor> _neighbours;
		private int _traversableElevation;
		private bool _useCache = false;
		
		private JobContainer[] _jobContainers;
		
		public PointsWithinReach(Neighbor[] neighbours, int2 maxDimensions, int traversableElevation, bool useCache)
		{
			_neighbours = new NativeArray<Neighbor>(neighbours.Length, Allocator.Persistent);
			_neighbours.CopyFrom(neighbours);
			_traversableElevation = traversableElevation;
			_useCache = useCache;

			if (_useCache)
			{
				// One persistent container per core when caching; otherwise every call allocates
				// and frees TempJob containers sized to the cache.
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
				Requests = new NativeArray<ReachRequest>(MaxChunkSize, allocator),
				Open = new NativeBinaryHeap<Node>(maxDimensions.x * maxDimensions.y, allocator),
				Closed = new NativeParallelHashMap<int2, Node>(maxDimensions.x * maxDimensions.y, allocator),
				Points = new NativeArray<PathNode>(ResultLimit * MaxChunkSize, allocator),
				Segments = new NativeArray<int2>(ResultLimit, allocator),
				Success = new NativeArray<bool>(ResultLimit, allocator),
				DebugList = new NativeList<Node>(0, allocator),
			};
		}

		public IEnumerable<PathNode> Single(ReachRequest request, PathfinderCache cache)
		{
			// Cached mode always reuses container 0, so a returned slice views buffers that the
			// next call reuses; uncached results are copied before disposal.
			JobContainer container = _useCache ? _jobContainers[0] : CreateContainer(cache.Dimensions, Allocator.TempJob);
			container.Requests[0] = request;
			
			PointsWithinReachJob job = new PointsWithinReachJob
			{
				RequestCount = 1,
				Requests = container.Requests,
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
			container.Handle.Complete();

			// Segment x is the start in Points and y the count.
			int2 segment = container.Segments[0];
			var result = container.Points.Slice(segment.x, segment.y);

			if (!_useCache)
			{
				var copiedPoints = result.ToArray();
				container.Dispose();
				
				return copiedPoints;
			}
			
			return result;
		}

		public List<IEnumerable<PathNode>> Multiple(ReachRequest[] requests, PathfinderCache cache)
		{
			// Example: 1000 requests on 8 cores give chunks of 125; 5000 give 625, capped to 256;
			// 20 give 3, raised to 8.
			int chunkMaxSize = math.min(MaxChunkSize, math.max(8, (int)math.ceil(requests.Length / (float)SystemInfo.processorCount)));
			List<ArraySegment<ReachRequest>> chunks = requests.AsChunks(chunkMaxSize);
			List<JobContainer> containers = new List<JobContainer>();
			List<IEnumerable<PathNode>> results = new List<IEnumerable<PathNode>>();

			foreach (ArraySegment<ReachRequest> chunk in chunks)
			{
				// The index stays below processorCount because the list is emptied whenever it
				// reaches that size.
				JobContainer container = _useCache ? _jobContainers[containers.Count] : CreateContainer(cache.Dimensions, Allocator.TempJob);
				container.RequestCount = 0;
				
				foreach (var request in chunk)
				{
					container.Requests[container.RequestCount] = request;
					container.RequestCount++;
				}
				
				PointsWithinReachJob job = new PointsWithinReachJob
				{
					RequestCount = container.RequestCount,
					Requests = container.Requests,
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

				// Jobs run in parallel until one per core is scheduled; then all are completed in
				// scheduling order, so results follow request order.
				if (containers.Count < SystemInfo.processorCount)
				{
					continue;
				}
				
				foreach (JobContainer cont in containers)
				{
					cont.Handle.Complete();

					int i = 0;
					// Segments has ResultLimit entries; the break at RequestCount keeps only this
					// container's requests, one result each.
					foreach (int2 segment in cont.Segments)
					{
						if (i >= cont.RequestCount) break;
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
						i++;
					}
					
					if (!_useCache)
					{
						cont.Dispose();
					}
				}

				containers.Clear();
			}

			// Completes the final partial batch; because it is last, cached slices are returned
			// uncopied.
			foreach (JobContainer cont in containers)
			{
				cont.Handle.Complete();

				int i = 0;
				foreach (int2 segment in cont.Segments)
				{
					if (i >= cont.RequestCount) break;
					var result = cont.Points.Slice(segment.x, segment.y);

					if (_useCache)
					{
						results.Add(result);
					}
					else
					{
						results.Add(result.ToArray());
					}
					i++;
				}
				
				if (!_useCache)
				{
					cont.Dispose();
				}
			}

			return results;
		}

		/// <summary>
		/// Uses the same batching but copies every node into one NativePathfinderResult, built from
		/// the request count and the total from TileCountWithinRadiusJob, so cached containers can
		/// be reused freely.
		/// </summary>
		public NativePathfinderResult MultipleNative(ReachRequest[] requests, PathfinderCache cache)
		{
			int chunkMaxSize = math.min(MaxChunkSize, math.max(8, (int)math.ceil(requests.Length / (float)SystemInfo.processorCount)));
			List<ArraySegment<ReachRequest>> chunks = requests.AsChunks(chunkMaxSize);
			List<JobContainer> containers = new List<JobContainer>();

			int tileCount = TileCountWithinRadiusJob.Run(requests);
			NativePathfinderResult results = new NativePathfinderResult(requests.Length, tileCount);

			for (int chunkIndex = 0; chunkIndex < chunks.Count; chunkIndex++)
			{
				ArraySegment<ReachRequest> chunk = chunks[chunkIndex];
				JobContainer container = _useCache ? _jobContainers[containers.Count] : CreateContainer(cache.Dimensions, Allocator.TempJob);
				container.RequestCount = 0;
				
				foreach (var request in chunk)
				{
					container.Requests[container.RequestCount] = request;
					container.RequestCount++;
				}
				
				PointsWithinReachJob job = new PointsWithinReachJob
				{
					RequestCount = container.RequestCount,
					Requests = container.Requests,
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

				// The chunkIndex test flushes the last chunk inside the loop, so no jobs remain
				// afterwards and no trailing loop is needed.
				if (containers.Count < SystemInfo.processorCount && chunkIndex < chunks.Count - 1)
				{
					continue;
				}
				
				foreach (JobContainer cont in containers)
				{
					cont.Handle.Complete();

					int i = 0;
					foreach (int2 segment in cont.Segments)
					{
						if (i >= cont.RequestCount) break;

						// Stored segments are (start, end) in results.nodes rather than (start,
						// count): container segment (10, 5) copies Points[10..14], and if nodes
						// already held 20 entries it records (20, 25).
						int start = results.nodes.Length;
						
						for (int j = segment.x; j < segment.x + segment.y; j++)
						{
							results.nodes.Add(cont.Points[j]);
						}

						int end = results.nodes.Length;
						results.segments.Add(new int2(start, end));
						
						i++;
					}
					
					if (!_useCache)
					{
						cont.Dispose();
					}
				}

				containers.Clear();
			}

			return results;
		}
		
		/// <summary>
		/// Frees the neighbour array and every cached container; a NativePathfinderResult returned
		/// earlier is separate and is not freed here.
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
		}

		/// <summary>
		/// Native working set and job handle for one batch of reach searches; struct copies share
		/// the same native buffers.
		/// </summary>
		private struct JobContainer : IDisposable
		{
			public int RequestCount;
			public JobHandle Handle;
			public NativeArray<ReachRequest> Requests;
			public NativeBinaryHeap<Node> Open;
			public NativeParallelHashMap<int2, Node> Closed;
			public NativeArray<PathNode> Points;
			public NativeArray<int2> Segments;
			public NativeArray<bool> Success;
			public NativeList<Node> DebugList;
			
			public void Dispose()
			{
				Requests.Dispose();
				Open.Dispose();
				Closed.Dispose();
				Points.Dispose();
				Segments.Dispose();
				Success.Dispose();
				DebugList.Dispose();
			}
		}
	}
}

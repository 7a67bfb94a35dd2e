/*
 * Shared state and helpers for the pathfinding jobs. It holds the cache grid, the neighbour table,
 * the open heap and closed map of one search, and the output arrays for points, segments and
 * success flags. Jobs call Reset between requests and build candidate steps with
 * TryCreateNeighbourNode, which asks GetTravelCost about the direct step and any narrow-pass
 * corners. They then queue the candidates through TryAddNodeToOpenList. An infinite cost marks a
 * step as blocked, as happens off the grid or across too large an elevation change.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Mathematics;

    [BurstCompile]
    public struct PathfinderJobContainer
    {
        /// <summary>
        /// Loop budget each job grants a single request.
        /// </summary>
        public int IterationLimit;
        /// <summary>
        /// Largest absolute elevation difference one step may cross.
        /// </summary>
        public int TraversableElevation;
        [ReadOnly]
        public NativeArray<Neighbor> Neighbours;

        public PathfinderCache Cache;

        [WriteOnly]
        public NativeArray<PathNode> Points;
        [WriteOnly]
        public NativeArray<int2> Segments;
        [WriteOnly]
        public NativeArray<bool> Success;

        /// <summary>
        /// Frontier of nodes still to expand; its Capacity bounds how many nodes one request can
        /// queue.
        /// </summary>
        public NativeBinaryHeap<Node> Open;
        /// <summary>
        /// Expanded points keyed by position; each stored Node keeps its Origin so paths can be
        /// walked back.
        /// </summary>
        public NativeParallelHashMap<int2, Node> Closed;

        public bool DebugEnabled;
        [WriteOnly]
        public NativeList<Node> DebugList;

        public void Reset()
        {
            Open.Reset();
            Closed.Clear();
        }

        public Node CreateNode(int2 point, int2 origin)
        {
            return new Node(point, origin);
        }

        public bool TryCreateNeighbourNode(Node origin, int neighbourIndex, bool ignoreBlockerOnToTile, bool checkClosedSet, out Node node)
        {
            var neighbor = Neighbours[neighbourIndex];
            // When EnableHexShift is 1, odd rows get an extra +1 on x, so offsets describe an
            // offset-row hex grid. For example, offset (0,1) from (2,3) gives (3,4), but from
            // (2,2) it gives (2,3).
            var point = origin.Point + neighbor.Offset + new int2(neighbor.EnableHexShift == 1 ? origin.Point.y % 2 == 0 ? 0 : 1 : 0, 0);
            node = CreateNode(point, origin.Point);

            // Node is already assigned before this early return, so callers can still read its
            // Point when the step is rejected.
            if (checkClosedSet && Closed.TryGetValue(node.Point, out _))
            {
                return false;
            }

            var travelCost = GetTravelCost(origin.Point, node.Point, ignoreBlockerOnToTile);
            if (math.isinf(travelCost))
            {
                return false;
            }
            
            // Adds the target tile's cost scaled by the neighbour's weight. For example, GCost 2,
            // tile cost 1.5 and weight 1.4 give 4.1.
            node.GCost = origin.GCost + travelCost * neighbor.Cost;

            // If either NarrowPass offset is all zero, the step passes. Otherwise at least one
            // corner route must be finite, going origin to corner and then corner to target. The
            // first leg always counts the corner's blocker.
            return
                !math.any(neighbor.NarrowPass1) ||
                !math.any(neighbor.NarrowPass2) ||
                !math.isinf(GetTravelCost(origin.Point, origin.Point + neighbor.NarrowPass1, false)) &&
                !math.isinf(GetTravelCost(origin.Point + neighbor.NarrowPass1, node.Point, ignoreBlockerOnToTile)) ||
                !math.isinf(GetTravelCost(origin.Point, origin.Point + neighbor.NarrowPass2, false)) &&
                !math.isinf(GetTravelCost(origin.Point + neighbor.NarrowPass2, node.Point, ignoreBlockerOnToTile));
        }

        /// <summary>
        /// The cost of entering toPoint is the target tile's travelCost, or 0 when
        /// ignoreBlockerOnToTile is set; the from tile's own cost is not included.
        /// </summary>
        public float GetTravelCost(int2 fromPoint, int2 toPoint, bool ignoreBlockerOnToTile)
        {
            if (IsOutsideOfMap(fromPoint))
            {
                return math.INFINITY;
            }

            if (IsOutsideOfMap(toPoint))
            {
                return math.INFINITY;
            }

            var fromCachePoint = Cache.Array[Cache.IndexOf(fromPoint)];
            var toCachePoint = Cache.Array[Cache.IndexOf(toPoint)];
            var deltaElevation = math.abs(toCachePoint.elevation - fromCachePoint.elevation);

            // For example, elevations 3 and 5 give a delta of 2, which is infinite with
            // TraversableElevation 1 and just the travel cost with 2.
            return (ignoreBlockerOnToTile ? 0 : toCachePoint.travelCost) + (deltaElevation <= TraversableElevation ? 0 : math.INFINITY);
        }

        /// <summary>
        /// Single-point form ignores elevation and reports infinity off the grid.
        /// </summary>
        public float GetTravelCost(int2 point)
        {
            if (IsOutsideOfMap(point))
            {
                return math.INFINITY;
            }

            return Cache.Array[Cache.IndexOf(point)].travelCost;
        }

        /// <summary>
        /// Has no bounds check, so the point must lie inside Cache.Dimensions.
        /// </summary>
        public bool CanEndMoveAt(int2 point)
        {
            return Cache.Array[Cache.IndexOf(point)].canEndMoveAt;
        }
        
        private bool IsOutsideOfMap(int2 point)
        {
            return 
                point.x < 0 ||
                point.y < 0 ||
                point.x >= Cache.Dimensions.x ||
                point.y >= Cache.Dimensions.y;
        }

        /// <summary>
        /// Returns false only when a new point does not fit in the heap, and the jobs end the
        /// request on that.
        /// </summary>
        public bool TryAddNodeToOpenList(Node node)
        {
            var index = Open.IndexOf(node);
            if (index >= 0)
            {
                // A cheaper route to a queued point replaces the entry by removing and
                // re-enqueuing it, which restores the heap order.
                if (node.GCost < Open[index].GCost)
                {
                    Open.RemoveAt(index);
                    Open.Enqueue(node);
                }
                else
                {
                    // An equal or costlier duplicate is dropped but still counts as success, and
                    // it is not logged to DebugList.
                    return true;
                }
            }
            else if (Open.Count < Open.Capacity)
            {
                Open.Enqueue(node);
            }
            else
            {
                return false;
            }

            if (DebugEnabled)
            {
                // Only nodes actually enqueued reach DebugList.
                DebugList.Add(node);
            }
            
            return true;
        }

        public void AddNodeAsPoint(Node node, int index)
        {
            // The caller owns the write cursor that index comes from.
            Points[index] = new PathNode(node.Point, node.GCost);
        }
    }
}

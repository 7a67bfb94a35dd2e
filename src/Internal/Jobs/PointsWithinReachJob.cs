/*
 * Floods outward from each ReachRequest's point through the open heap. Each expanded tile is
 * written with its accumulated cost into Points in ascending order from index 0, and Segments[i]
 * gets the start index and the count for request i. A request stops when the heap empties, Points
 * is full or the iteration limit is hit. Tiles left with less than half a step of reach are
 * recorded but not expanded.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;
    using Unity.Mathematics;

    [BurstCompile]
    public struct PointsWithinReachJob : IJob
    {
        /// <summary>
        /// For example, reach 5 and GCost 4.6 leave 0.4, which is below this limit, so that tile is
        /// recorded as a leaf.
        /// </summary>
        private const float LastMovementStepLimit = .5f;

        public int RequestCount;

        [ReadOnly]
        public NativeArray<ReachRequest> Requests;
        public PathfinderJobContainer Container;

        private int _currentPoint;

        public void Execute()
        {
            _currentPoint = 0;

            for (int i = 0; i < RequestCount; i++)
            {
                Container.Reset();
                FindReach(i, Requests[i].Point, Requests[i].Reach);
            }
        }

        private void FindReach(int requestIndex, int2 point, float reach)
        {
            // A reach at or below 0.001 writes an empty segment for this request.
            if (reach <= 0.001f)
            {
                Container.Segments[requestIndex] = int2.zero;
                return;
            }

            var pointsStart = _currentPoint;

            var node = Container.CreateNode(point, point); //This point is the origin. The origin is its own origin
            // The origin is enqueued directly, bypassing TryAddNodeToOpenList, so it is never
            // logged to DebugList.
            Container.Open.Enqueue(node);

            var safetyLimit = Container.IterationLimit;

            while (safetyLimit > 0)
            {
                // The check on Points.Length keeps the ascending cursor from writing past the end
                // of Points.
                if (Container.Open.Count <= 0 || _currentPoint >= Container.Points.Length)
                {
                    break;
                }

                node = Container.Open.Dequeue();

                // Already-expanded points are skipped, and the skip does not use up the budget.
                if (!Container.Closed.TryAdd(node.Point, node))
                {
                    continue;
                }

                Container.AddNodeAsPoint(node, _currentPoint);
                _currentPoint++;

                if (reach - node.GCost < LastMovementStepLimit)
                {
                    safetyLimit--;
                    continue;
                }

                for (int neighbourIndex = 0; neighbourIndex < Container.Neighbours.Length; neighbourIndex++)
                {
                    // checkClosedSet is false here, so expanded points may be queued again; the
                    // Closed.TryAdd above discards them once they are dequeued.
                    if (!Container.TryCreateNeighbourNode(node, neighbourIndex, false, false, out var neighbourNode))
                    {
                        continue;
                    }
                    
                    if (!Container.TryAddNodeToOpenList(neighbourNode))
                    {
                        // A full heap ends the request without a segment, though the points it
                        // already wrote stay and the cursor stays advanced.
                        return;
                    }
                }

                safetyLimit--;
            }

            var totalPoints = _currentPoint - pointsStart;
            Container.Segments[requestIndex] = new int2(pointsStart, totalPoints);
        }
    }
}

/*
 * Runs a heuristic-guided search for each PathRequest in turn, and the container's open and closed
 * sets are reset before each one. Each path is written into Points from the back of the array
 * toward the front, starting at the end point. As a result, one request's points read from start
 * to end in ascending index order. Segments[i] gives the first index and the count, and Success[i]
 * tells whether the end was reached. A blocked end tile is still targeted by ignoring its own
 * cost. An end that is not a legal stopping place may only be entered from the start or from a
 * tile where a move can end.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;
    using Unity.Mathematics;

    [BurstCompile]
    public struct PointsInPathJob : IJob
    {
        public int RequestCount;

        [ReadOnly]
        public NativeArray<PathRequest> Requests;
        public PathfinderJobContainer Container;

        /// <summary>
        /// Descending write cursor into Container.Points, shared by all requests of one Execute.
        /// </summary>
        private int _currentPoint;
        
        public bool UseSquareHeuristic;
        public float SquareHeuristicDistanceMultiplier;

        public void Execute()
        {
            // Writing starts at the last slot, so later requests occupy lower indices.
            _currentPoint = Container.Points.Length - 1;

            for (int i = 0; i < RequestCount; i++)
            {
                Container.Reset();
                FindPath(i, Requests[i].From, Requests[i].To);
            }
        }

        private void FindPath(int requestIndex, int2 start, int2 end)
        {
            // Start equal to end writes no Segments for this request, and a failed Success, so
            // a reused container reads no earlier path.
            if (math.all(start == end))
            {
                Container.Success[requestIndex] = false;
                return;
            }
            
            // The start node names itself as origin.
            var node = Container.CreateNode(start, start);
            Container.TryAddNodeToOpenList(node);
            
            // An end with infinite cost, blocked or off the grid, is still searched for through
            // the retry below.
            var endPointIsObstructed = math.isinf(Container.GetTravelCost(end));
            // The ternary keeps CanEndMoveAt, which has no bounds check, from being called on an
            // off-grid end.
            var endPointCanEndMoveAt = endPointIsObstructed ? false : Container.CanEndMoveAt(end);

            var safetyLimit = Container.IterationLimit;

            while (safetyLimit > 0)
            {
                if (Container.Open.Count <= 0)
                {
                    break;
                }

                node = Container.Open.Dequeue();

                // The search stops when the end is dequeued, not when it is discovered, and node
                // then holds the end for reconstruction.
                if (math.all(node.Point == end))
                {
                    break;
                }

                // TryAdd fails for a point that was already expanded, so stale heap entries are
                // skipped without using up the budget.
                if (!Container.Closed.TryAdd(node.Point, node))
                {
                    continue;
                }

                for (int neighbourIndex = 0; neighbourIndex < Container.Neighbours.Length; neighbourIndex++)
                {
                    var validNeighbour = Container.TryCreateNeighbourNode(node, neighbourIndex, false, true, out var neighbourNode);
                    
                    // When the only thing blocking the end is its own tile cost, the step is
                    // retried ignoring that cost; elevation and narrow-pass rules still apply.
                    if (!validNeighbour && endPointIsObstructed && math.all(neighbourNode.Point == end))
                    {
                        validNeighbour = Container.TryCreateNeighbourNode(node, neighbourIndex, true, true, out neighbourNode);
                    }

                    // Only the start itself, or a tile where a move can end, may step into an end
                    // where a move cannot end.
                    if (validNeighbour && !endPointCanEndMoveAt && math.all(neighbourNode.Point == end))
                    {
                        validNeighbour = math.all(node.Point == start) || Container.CanEndMoveAt(node.Point);
                    }

                    if (validNeighbour)
                    {
                        neighbourNode.HCost = GetHeuristic(neighbourNode.Point, end);
                        if (!Container.TryAddNodeToOpenList(neighbourNode))
                        {
                            // A full heap leaves FindPath here, before ReconstructPath, so neither
                            // Success nor Segments is written for this request.
                            return;
                        }
                    }
                }

                // Only real expansions use up the iteration budget.
                safetyLimit--;
            }

            // The loop also exits when the heap empties or the budget runs out. In those cases
            // node is the last dequeued node, Success becomes false, and the points lead back from
            // that node instead.
            ReconstructPath(requestIndex, start, end, node);
        }

        private float GetHeuristic(int2 point, int2 end)
        {           
            if (UseSquareHeuristic)
            {
                // Square mode computes max(dx,dy) times the multiplier, because dx+dy-min equals
                // max. For example, dx 3 and dy 5 give 5 times the multiplier.
                int deltaY = math.abs(end.y - point.y);
                int deltaX = math.abs(end.x - point.x);

                int minDelta = math.min(deltaY, deltaX);
                return (deltaY + deltaX - minDelta) * SquareHeuristicDistanceMultiplier;
            }

            // Hex mode uses an offset-row distance in which row steps can absorb some column
            // steps, and it is not scaled by the multiplier.
            var signedDeltaX = end.x - point.x;
            var signedDeltaY = end.y - point.y;
            
            var absDeltaX = math.abs(signedDeltaX);
            var absDeltaY = math.abs(signedDeltaY);
            
            // Moving left from an even row, or right from an odd row, absorbs (dy+1)/2 columns;
            // otherwise dy/2. For example, (0,0) to (3,2) gives dx 3 - 1 = 2, so a total of 4.
            if (signedDeltaX < 0 ^ (point.y & 1) == 1)
                absDeltaX = math.max(0, absDeltaX - (absDeltaY + 1) / 2);
            else
                absDeltaX = math.max(0, absDeltaX - absDeltaY / 2);

            
            return absDeltaX + absDeltaY;
        }

        /// <summary>
        /// Walks Origin links through Closed from the given node back to the start, writing each
        /// point at the descending cursor and the start last.
        /// </summary>
        private void ReconstructPath(int requestIndex, int2 start, int2 end, Node currentNode)
        {
            Container.Success[requestIndex] = math.all(currentNode.Point == end);
            
            var pointsStart = _currentPoint;
            while (!math.all(currentNode.Point == start))
            {
                Container.AddNodeAsPoint(currentNode, _currentPoint);
                _currentPoint--;

                // The end node is never put in Closed, but its Origin is. If a link is missing,
                // the walk stops here without writing a segment.
                if (!Container.Closed.TryGetValue(currentNode.Origin, out currentNode))
                {
                    return;
                }
            }

            Container.AddNodeAsPoint(currentNode, _currentPoint);
            _currentPoint--;
            
            // For example, a fresh cursor 9 and a three-point path fill 9, 8 and 7, leave the
            // cursor at 6 and store (7,3).
            Container.Segments[requestIndex] = new int2(_currentPoint + 1, (pointsStart - _currentPoint));
        }
    }
}

/*
 * Drives the public Pathfinder over small TestMap grids. It checks the paths, reaches, packed
 * native results and debug output the Pathfinder returns, and the helper checks on paths. It also
 * checks PathfinderCache indexing and runs the two copy jobs directly. Paths are compared in
 * walking order, with the running travel cost on each node. Reach results are sorted first, since
 * their order is the search's own.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Pathfinding.Internal.Jobs;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Xunit;
using static Fennelia.Pathfinding.Tests.TestMap;

namespace Fennelia.Pathfinding.Tests
{
    /// <summary>
    /// One test a job, through the public Pathfinder.
    /// </summary>
    public class PathfinderTests
    {
        // (0,0) to (2,0) has one way round the wall at x = 1; the column x = 4 is walled off.
        internal static readonly string[] Walled = { ".#.#.", ".#.#.", "...#." };

        /// <summary>
        /// The tiles walked from (0,0) down column 0, along row 2 and up column 2 to (2,0), costing
        /// 1 a step, so the goal is reached at 6.
        /// </summary>
        private static readonly (int, int, float)[] AroundTheWall =
            { (0, 0, 0f), (0, 1, 1f), (0, 2, 2f), (1, 2, 3f), (2, 2, 4f), (2, 1, 5f), (2, 0, 6f) };

        [Fact]
        public void PathGoesAroundTheWallAndAWalledInGoalGivesNone()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            Assert.Equal(AroundTheWall, Tiles(pathfinder.PointsInPath(0, new int2(0, 0), new int2(2, 0))));
            // The goal (4,0) lies in the column cut off by the wall at x = 3, so no path is given.
            Assert.Empty(pathfinder.PointsInPath(0, new int2(0, 0), new int2(4, 0)));
        }

        [Fact]
        public void PathsForManyRequestsComeInRequestOrder()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            // The second request has no path and the third stays inside the walled-off column. An
            // empty result must keep its place in the list.
            var results = pathfinder.PointsInPath(0, new[]
            {
                new PathRequest(new int2(0, 0), new int2(2, 0)),
                new PathRequest(new int2(0, 0), new int2(4, 0)),
                new PathRequest(new int2(4, 0), new int2(4, 2))
            });

            Assert.Equal(3, results.Count);
            Assert.Equal(AroundTheWall, Tiles(results[0]));
            Assert.Empty(results[1]);
            // The start costs 0 and each of the two steps costs 1.
            Assert.Equal(new[] { (4, 0, 0f), (4, 1, 1f), (4, 2, 2f) }, Tiles(results[2]));
        }

        /// <summary>
        /// The only tiles within 3 of (0,0) in Walled: (1,0) and (1,1) are walls, and (2,2) would
        /// cost 4.
        /// </summary>
        private static readonly (int, int, float)[] WithinThreeOfTheCorner = { (0, 0, 0f), (0, 1, 1f), (0, 2, 2f), (1, 2, 3f) };

        [Fact]
        public void ReachGivesTheTilesTheBudgetReachesAndNoneForZero()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            Assert.Equal(WithinThreeOfTheCorner, Sorted(pathfinder.PointsInReach(0, new int2(0, 0), 3f)));
            // A budget of 0 gives no tiles at all, not even the start.
            Assert.Empty(pathfinder.PointsInReach(0, new int2(0, 0), 0f));
        }

        private static readonly ReachRequest[] TwoReaches = { new ReachRequest(new int2(0, 0), 3f), new ReachRequest(new int2(4, 0), 1f) };

        [Fact]
        public void ReachForManyRequestsComesInRequestOrder()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            var results = pathfinder.PointsInReach(0, TwoReaches);

            Assert.Equal(2, results.Count);
            Assert.Equal(WithinThreeOfTheCorner, Sorted(results[0]));
            // From (4,0) with a budget of 1, only the start and (4,1) are reached, since the wall
            // at x = 3 blocks the left.
            Assert.Equal(new[] { (4, 0, 0f), (4, 1, 1f) }, Sorted(results[1]));
        }

        [Fact]
        public void PackedReachHoldsOneStartEndSegmentPerRequest()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            using NativePathfinderResult result = pathfinder.PointsInReachNative(0, TwoReaches);

            // Each segment is a start and end index into nodes: 4 tiles for the first request,
            // then 2 more, from 4 to 6.
            Assert.Equal(new[] { new int2(0, 4), new int2(4, 6) }, result.segments.ToArray());
            PathNode[] nodes = result.nodes.ToArray();
            Assert.Equal(WithinThreeOfTheCorner, Sorted(nodes[0..4]));
            Assert.Equal(new[] { (4, 0, 0f), (4, 1, 1f) }, Sorted(nodes[4..6]));
        }

        [Fact]
        public void DebugPathAlsoGivesTheNodesTried()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            var found = pathfinder.PointsInPathDebug(0, new int2(0, 0), new int2(2, 0));
            Assert.Equal(AroundTheWall, Tiles(found.path));
            // The start is the first node tried.
            Assert.Equal(new int2(0, 0), found.traveledNodes[0].Point);

            // Every tile of the start's part of the map is tried before the search gives up.
            var walledIn = pathfinder.PointsInPathDebug(0, new int2(0, 0), new int2(4, 0));
            Assert.Empty(walledIn.path);
            // The start's region is the seven tiles of AroundTheWall. Both sides are sorted, since
            // the order of trying is the search's own.
            Assert.Equal(AroundTheWall.Select(t => new int2(t.Item1, t.Item2)).OrderBy(p => p.y).ThenBy(p => p.x),
                walledIn.traveledNodes.Select(n => n.Point).OrderBy(p => p.y).ThenBy(p => p.x));
        }

        [Fact]
        public void PathChecksReadTheLastNodeAndRefuseEmptyPaths()
        {
            using var map = TestMap.Open(3, 3);
            using var pathfinder = map.Pathfinder(Neighbor.SquareDiagonal, useSquareHeuristic: true);

            PathNode[] path = pathfinder.PointsInPath(0, new int2(0, 0), new int2(2, 2)).ToArray();

            // On an open map a diagonal step costs 1.4, so two of them reach (2,2) at 2.8.
            Assert.Equal(new[] { (0, 0, 0f), (1, 1, 1.4f), (2, 2, 2.8f) }, Tiles(path));
            Assert.True(path.IsReachable(2f, true));
            // The last node costs 2.8, over the budget of 2, and the check passes only when the
            // flag is true.
            Assert.False(path.IsReachable(2f, false));
            Assert.True(path.ContainsPoint(new int2(1, 1)));
            Assert.False(path.ContainsPoint(new UnityEngine.Vector2Int(0, 1)));
            Assert.True(path.ContainsPoint(new UnityEngine.Vector2Int(2, 2)));
            Assert.True(path.IsFullyTraversable());
            // A node with infinite travel cost makes the path not fully traversable.
            Assert.False(path.Append(new PathNode(new int2(2, 1), math.INFINITY)).ToArray().IsFullyTraversable());

            // A null array and an empty one give false for every check.
            foreach (PathNode[] none in new[] { null, Array.Empty<PathNode>() })
            {
                Assert.False(none.IsReachable(10f, false));
                Assert.False(none.ContainsPoint(new int2(0, 0)));
                Assert.False(none.IsFullyTraversable());
            }
        }

        [Fact]
        public void CacheIndexesRowMajorClampsPointsOffTheMapAndDisposesTwice()
        {
            var cache = new PathfinderCache(10, 5);

            // Row-major: y * width + x = 2 * 10 + 3 = 23.
            Assert.Equal(23, cache.IndexOf(new int2(3, 2)));
            // (-4,7) clamps to (0,4), and 4 * 10 + 0 = 40.
            Assert.Equal(40, cache.IndexOfClamped(new int2(-4, 7)));
            // (12,-1) clamps to (9,0), giving index 9.
            Assert.Equal(9, cache.IndexOfClamped(new int2(12, -1)));

            cache.Dispose();
            // A second Dispose must not throw.
            cache.Dispose();
            Assert.False(cache.isValid);
        }

        [Fact]
        public void CopyJobsAppendSegmentsAsStartAndEndAndCarryTheCountersOn()
        {
            PathNode[] nodes = { new PathNode(new int2(0, 0)), new PathNode(new int2(1, 0)), new PathNode(new int2(2, 0)) };
            var incomingNodes = new NativeArray<PathNode>(nodes, Allocator.TempJob);
            var outgoingNodes = new NativeArray<PathNode>(8, Allocator.TempJob);
            var outgoingSegments = new NativeArray<int2>(4, Allocator.TempJob);
            var segmentCount = new NativeArray<int>(1, Allocator.TempJob);
            var nodeCount = new NativeArray<int>(1, Allocator.TempJob);

            // Incoming segments here are read as (start, length). The counters live in native
            // arrays, so a second run of the same job appends after the first.
            var job = new CopySegmentAndNodesJob
            {
                requestCount = 2,
                incomingSegments = new NativeArray<int2>(new[] { new int2(0, 2), new int2(2, 1) }, Allocator.TempJob),
                outgoingSegments = outgoingSegments,
                segmentCount = segmentCount,
                incomingNodes = incomingNodes,
                outgoingNodes = outgoingNodes,
                nodeCount = nodeCount
            };
            job.Schedule().Complete();
            job.requestCount = 1;
            job.incomingSegments = new NativeArray<int2>(new[] { new int2(1, 2) }, Allocator.TempJob);
            job.Schedule().Complete();

            // (0,2) copies nodes 0 and 1 to 0..2. (2,1) copies node 2 to 2..3. On the second run
            // (1,2) copies nodes 1 and 2 to 3..5. That makes 3 segments and 5 nodes.
            Assert.Equal(new[] { new int2(0, 2), new int2(2, 3), new int2(3, 5) }, outgoingSegments.Take(3));
            Assert.Equal(3, segmentCount[0]);
            Assert.Equal(5, nodeCount[0]);
            Assert.Equal(new[] { 0, 1, 2, 1, 2 }, outgoingNodes.Take(5).Select(n => n.point.x));

            var copied = new NativeArray<PathNode>(3, Allocator.TempJob);
            // A parallel job over 3 indices, copying one element per index.
            new CopyJob<PathNode> { incoming = incomingNodes, outgoing = copied }.Schedule(3, 1).Complete();
            Assert.Equal(nodes, copied.ToArray());
        }
    }
}

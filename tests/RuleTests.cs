/*
 * Pins down the rules the searches follow, each through a small TestMap. These are the hexagon
 * offsets for odd and even rows, diagonal steps past walls, and the climb limit of
 * traversableElevation. They also cover end tiles that are walls or marked 'n', cache on against
 * off, and the diagonal heuristic. The tests go on to check the open-list heap on its own,
 * requests that follow earlier ones when the cache is used, batches split into many chunks, and
 * the lattice count for a radius.
 */
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Pathfinding.Internal.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;
using static Fennelia.Pathfinding.Tests.TestMap;

namespace Fennelia.Pathfinding.Tests
{
    /// <summary>
    /// The rules the jobs rest on: neighbour tables, elevation, end tiles, cache and heuristic.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void HexagonShiftsOddRowsOneColumnRight()
        {
            using var map = TestMap.Open(4, 4);
            using var pathfinder = map.Pathfinder(Neighbor.Hexagon);

            // A reach of 1 gives the start and its six neighbours.
            var oddRow = Sorted(pathfinder.PointsInReach(0, new int2(1, 1), 1f)).Select(t => (t.Item1, t.Item2));
            var evenRow = Sorted(pathfinder.PointsInReach(0, new int2(1, 2), 1f)).Select(t => (t.Item1, t.Item2));

            // On odd row 1 the rows above and below take columns 1 and 2, x and x + 1.
            Assert.Equal(new[] { (1, 0), (2, 0), (0, 1), (1, 1), (2, 1), (1, 2), (2, 2) }, oddRow);
            // On even row 2 they take columns 0 and 1, x - 1 and x.
            Assert.Equal(new[] { (0, 1), (1, 1), (0, 2), (1, 2), (2, 2), (0, 3), (1, 3) }, evenRow);
        }

        [Fact]
        public void DiagonalStepBetweenTwoWallsIsRefusedAndOneOpenSideLetsItPass()
        {
            using var closed = new TestMap(".#", "#.");
            using var closedFinder = closed.Pathfinder(Neighbor.SquareDiagonal, useSquareHeuristic: true);
            using var open = new TestMap(".#", "..");
            using var openFinder = open.Pathfinder(Neighbor.SquareDiagonal, useSquareHeuristic: true);

            // Both side tiles (1,0) and (0,1) are walls, so the diagonal is refused and no other
            // way exists.
            Assert.Empty(closedFinder.PointsInPath(0, new int2(0, 0), new int2(1, 1)));
            // With (0,1) open the diagonal is taken at 1.4, not the 2 of going round.
            Assert.Equal(new[] { (0, 0, 0f), (1, 1, 1.4f) }, Tiles(openFinder.PointsInPath(0, new int2(0, 0), new int2(1, 1))));
        }

        [Fact]
        public void PathClimbsNoHigherThanTraversableElevationAStep()
        {
            // (0,1) to (0,2) climbs 2, so the path goes round by the ramp at (2,1).
            using var map = new TestMap("000", "0#1", "222");
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            // The wall at (1,1) forces a choice of sides. The left climbs from 0 to 2, while the
            // right climbs 0 to 1 to 2, so the path costs 6.
            Assert.Equal(new[] { (0, 0, 0f), (1, 0, 1f), (2, 0, 2f), (2, 1, 3f), (2, 2, 4f), (1, 2, 5f), (0, 2, 6f) },
                Tiles(pathfinder.PointsInPath(0, new int2(0, 0), new int2(0, 2))));
        }

        [Fact]
        public void EndTilesObstructedOrWhereNoMoveMayEnd()
        {
            using var map = new TestMap(".nn#", "#...");
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            // The wall at (3,0) is reached by walking up to it; its own cost is left out.
            Assert.Equal(new[] { (3, 1, 0f), (3, 0, 0f) }, Tiles(pathfinder.PointsInPath(0, new int2(3, 1), new int2(3, 0))));
            // (2,0) can't be entered from (1,0), where no move may end, but from (2,1).
            Assert.Equal(new[] { (0, 0, 0f), (1, 0, 1f), (1, 1, 2f), (2, 1, 3f), (2, 0, 4f) },
                Tiles(pathfinder.PointsInPath(0, new int2(0, 0), new int2(2, 0))));
            // From the start it may be entered directly, even where the start is such a tile too.
            Assert.Equal(new[] { (1, 0, 0f), (2, 0, 1f) }, Tiles(pathfinder.PointsInPath(0, new int2(1, 0), new int2(2, 0))));
        }

        [Fact]
        public void CacheOnAndOffGiveTheSameResults()
        {
            using var map = new TestMap(PathfinderTests.Walled);
            using var cached = map.Pathfinder(Neighbor.Square, useCache: true);
            using var uncached = map.Pathfinder(Neighbor.Square);
            var paths = new[] { new PathRequest(new int2(0, 0), new int2(2, 0)), new PathRequest(new int2(0, 2), new int2(4, 2)) };
            var reaches = new[] { new ReachRequest(new int2(0, 0), 2f), new ReachRequest(new int2(2, 2), 3f) };

            // Single and batched calls both run under each setting, so every entry point is
            // checked with the cache used.
            Assert.Equal(Tiles(uncached.PointsInPath(0, paths[0])), Tiles(cached.PointsInPath(0, paths[0])));
            Assert.Equal(uncached.PointsInPath(0, paths).Select(Tiles), cached.PointsInPath(0, paths).Select(Tiles));
            Assert.Equal(Tiles(uncached.PointsInReach(0, reaches[1])), Tiles(cached.PointsInReach(0, reaches[1])));
            Assert.Equal(uncached.PointsInReach(0, reaches).Select(Tiles), cached.PointsInReach(0, reaches).Select(Tiles));
            Assert.Equal(Tiles(uncached.PointsInPathDebug(0, new int2(0, 0), new int2(2, 0)).path),
                Tiles(cached.PointsInPathDebug(0, new int2(0, 0), new int2(2, 0)).path));
        }

        [Fact]
        public void SquareHeuristicFindsTheShortestDiagonalPath()
        {
            using var map = TestMap.Open(10, 10);
            using var pathfinder = map.Pathfinder(Neighbor.SquareDiagonal, useSquareHeuristic: true);

            var diagonal = pathfinder.PointsInPath(0, new int2(0, 0), new int2(3, 3)).ToArray();
            var oneStraight = pathfinder.PointsInPath(0, new int2(0, 0), new int2(3, 4)).ToArray();

            // Three diagonal steps, 3 x 1.4, and a straight one more.
            Assert.Equal(new[] { new int2(0, 0), new int2(1, 1), new int2(2, 2), new int2(3, 3) }, diagonal.Select(n => n.point));
            // 3 x 1.4 = 4.2.
            Assert.Equal(4.2f, diagonal[^1].travelCost, 3);
            // 4.2 for the diagonals plus 1 for the straight step.
            Assert.Equal(5.2f, oneStraight[^1].travelCost, 3);
        }

        [Fact]
        public void OpenListDequeuesTheLowestFCostThenHCostAfterAnyRemoval()
        {
            var heap = new NativeBinaryHeap<Node>(8, Allocator.TempJob);
            // Costs fall as x rises, apart from x = 3 and 4, so the heap has to reorder.
            float[] fCosts = { 7, 6, 5, 3, 4, 2, 1 };
            for (int i = 0; i < fCosts.Length; i++)
            {
                heap.Enqueue(new Node(new int2(i, 0), int2.zero) { GCost = fCosts[i] });
            }

            // A point that was never enqueued gives -1.
            Assert.Equal(-1, heap.IndexOf(new Node(new int2(9, 0), int2.zero)));
            // The lookup node has no GCost set, yet it is expected to find the entry enqueued with
            // 7 and remove it.
            heap.RemoveAt(heap.IndexOf(new Node(new int2(0, 0), int2.zero)));
            var order = new System.Collections.Generic.List<int>();
            while (heap.Count > 0)
            {
                order.Add(heap.Dequeue().Point.x);
            }
            // The entries come out by rising cost, 1 for x = 6 up to 6 for x = 1, with x = 0 gone.
            Assert.Equal(new[] { 6, 5, 3, 4, 2, 1 }, order);

            heap.Enqueue(new Node(new int2(1, 0), int2.zero) { GCost = 3, HCost = 2 });
            heap.Enqueue(new Node(new int2(2, 0), int2.zero) { GCost = 5, HCost = 0 });
            // Of the two, the entry with HCost 0 is expected first.
            Assert.Equal(new int2(2, 0), heap.Dequeue().Point);
            heap.Dispose();
        }

        [Fact]
        public void PathFromATileToItselfIsEmptyAfterAnEarlierPath()
        {
            using var map = TestMap.Open(10, 10);
            using var pathfinder = map.Pathfinder(Neighbor.Square, useCache: true);
            var earlier = new PathRequest(new int2(1, 1), new int2(8, 1));
            var itself = new PathRequest(new int2(2, 2), new int2(2, 2));

            // The earlier search runs first so that any state it leaves behind could show up in
            // the next result.
            Assert.NotEmpty(pathfinder.PointsInPath(0, earlier));
            Assert.Empty(pathfinder.PointsInPath(0, itself));
            Assert.NotEmpty(pathfinder.PointsInPathDebug(0, earlier.From, earlier.To).path);
            Assert.Empty(pathfinder.PointsInPathDebug(0, itself.From, itself.To).path);
            Assert.NotEmpty(pathfinder.PointsInPath(0, new[] { earlier, earlier })[1]);
            // A repeated earlier request still gives a path, while a start equal to its goal gives
            // none even after one.
            Assert.Empty(pathfinder.PointsInPath(0, new[] { earlier, itself })[1]);
        }

        [Fact]
        public void ReachOfZeroAmongManyIsEmptyAfterAnEarlierReach()
        {
            using var map = TestMap.Open(10, 10);
            using var pathfinder = map.Pathfinder(Neighbor.Square, useCache: true);
            var some = new ReachRequest(new int2(5, 5), 2f);
            var none = new ReachRequest(new int2(5, 5), 0f);

            Assert.NotEmpty(pathfinder.PointsInReach(0, new[] { some, some })[1]);
            Assert.Empty(pathfinder.PointsInReach(0, new[] { some, none })[1]);

            pathfinder.PointsInReachNative(0, new[] { some, some }).Dispose();
            using var packed = pathfinder.PointsInReachNative(0, new[] { some, none });
            // On an open map a reach of 2 from (5,5) covers 1 + 4 + 8 = 13 tiles. The empty second
            // result is the segment (13,13), with start equal to end.
            Assert.Equal(new[] { new int2(0, 13), new int2(13, 13) }, packed.segments.ToArray());
        }

        [Fact]
        public void ManyRequestsInMoreChunksThanCoresEachGetTheirOwnResult()
        {
            // Row 5 is walled except at x = 9, so every path crosses at that gap.
            using var map = new TestMap(Enumerable.Range(0, 10).Select(y => y == 5 ? "#########." : "..........").ToArray());
            using var pathfinder = map.Pathfinder(Neighbor.Square, useCache: true);
            // Reach chunks are capped at 256 requests: one chunk more than there are cores.
            int count = 256 * UnityEngine.SystemInfo.processorCount + 1;
            var paths = Enumerable.Range(0, count).Select(i => new PathRequest(new int2(i % 10, 0), new int2(9 - i % 7, 9))).ToArray();
            // Budgets run from 1 to 4 and starts vary, so neighbouring requests give different
            // results.
            var reaches = Enumerable.Range(0, count).Select(i => new ReachRequest(new int2(i % 10, i % 9), 1 + i % 4)).ToArray();

            var pathResults = pathfinder.PointsInPath(0, paths).Select(Tiles).ToArray();
            var reachResults = pathfinder.PointsInReach(0, reaches).Select(Tiles).ToArray();

            // Each batched result must match the same request run alone, which shows no result was
            // mixed up between chunks.
            Assert.Equal(paths.Select(r => Tiles(pathfinder.PointsInPath(0, r))), pathResults);
            Assert.Equal(reaches.Select(r => Tiles(pathfinder.PointsInReach(0, r))), reachResults);
        }

        [Theory]
        [InlineData(1f, 5)]
        [InlineData(1.5f, 9)]
        [InlineData(2f, 13)]
        [InlineData(5f, 81)]
        public void TileCountIsTheLatticePointsWithinTheRadius(float radius, int count)
        {
            // For radius 2, the points with x² + y² ≤ 4 are the centre, 4 at distance 1, the 4
            // diagonals at 1.41 and 4 at distance 2, making 13. (2,1), at 2.24, is left out.
            Assert.Equal(count, TileCountWithinRadiusJob.Run(new[] { new ReachRequest(int2.zero, radius) }));
        }
    }
}

using System;
using System.Linq;
using Fennelia.Pathfinding;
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
        private static readonly string[] Walled = { ".#.#.", ".#.#.", "...#." };

        private static readonly (int, int, float)[] AroundTheWall =
            { (0, 0, 0f), (0, 1, 1f), (0, 2, 2f), (1, 2, 3f), (2, 2, 4f), (2, 1, 5f), (2, 0, 6f) };

        [Fact]
        public void PathGoesAroundTheWallAndAWalledInGoalGivesNone()
        {
            using var map = new TestMap(Walled);
            using var pathfinder = map.Pathfinder(Neighbor.Square);

            Assert.Equal(AroundTheWall, Tiles(pathfinder.PointsInPath(0, new int2(0, 0), new int2(2, 0))));
            Assert.Empty(pathfinder.PointsInPath(0, new int2(0, 0), new int2(4, 0)));
        }
    }
}

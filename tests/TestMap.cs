using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Pathfinding.Tests
{
    /// <summary>
    /// Plays the game's part: one map, cache id 0, drawn as rows with y = 0 first.
    /// '.' costs 1, '#' is a wall, 'n' costs 1 but a move may not end there, a digit is a tile
    /// of that elevation costing 1.
    /// </summary>
    public sealed class TestMap : IPathfinderCacheProvider, IDisposable
    {
        public PathfinderCache Cache;

        public TestMap(params string[] rows)
        {
            Cache = new PathfinderCache(rows[0].Length, rows.Length);
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    char c = rows[y][x];
                    Cache.Array[Cache.IndexOf(new int2(x, y))] = new CachePoint
                    {
                        travelCost = c == '#' ? math.INFINITY : 1f,
                        elevation = (sbyte)(char.IsDigit(c) ? c - '0' : 0),
                        canEndMoveAt = c != 'n'
                    };
                }
            }
        }

        public static TestMap Open(int width, int height) =>
            new TestMap(Enumerable.Repeat(new string('.', width), height).ToArray());

        public Pathfinder Pathfinder(Neighbor[] neighbours, bool useCache = false, bool useSquareHeuristic = false) =>
            new Pathfinder(this, neighbours, new Pathfinder.Settings
            {
                maxDimensions = Cache.Dimensions,
                traversableElevation = 1,
                useCache = useCache,
                useSquareHeuristic = useSquareHeuristic,
                squareHeuristicDistanceMultiplier = 1f
            });

        public PathfinderCache GetCache(int cacheId, PathfinderCacheType type) => Cache;

        public sbyte GetElevation(Vector2Int point) => Cache.Array[Cache.IndexOf(new int2(point.x, point.y))].elevation;

        public void Dispose() => Cache.Dispose();

        /// <summary>
        /// The nodes as (x, y, travel cost), in the order they came.
        /// </summary>
        public static (int, int, float)[] Tiles(IEnumerable<PathNode> nodes) =>
            nodes.Select(n => (n.point.x, n.point.y, n.travelCost)).ToArray();

        /// <summary>
        /// The nodes sorted by y then x, for results whose order is the search's own.
        /// </summary>
        public static (int, int, float)[] Sorted(IEnumerable<PathNode> nodes) =>
            Tiles(nodes).OrderBy(t => t.Item2).ThenBy(t => t.Item1).ToArray();
    }
}

using System;
using System.Linq;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;

// Plays the game's part: a 7x5 map with a wall at x = 3 from y = 0 to y = 3.
using var map = new MapProvider(7, 5);
for (int y = 0; y <= 3; y++)
{
    map.Set(3, y, math.INFINITY);
}

var settings = new Pathfinder.Settings
{
    maxDimensions = new int2(7, 5),
    traversableElevation = 1,
    useCache = true
};

using (var pathfinder = new Pathfinder(map, Neighbor.Square, settings))
{
    var path = pathfinder.PointsInPath(0, new int2(1, 1), new int2(5, 1));
    Console.WriteLine("Path from (1,1) to (5,1): " + Format(path));

    var reach = pathfinder.PointsInReach(0, new int2(1, 1), 2f);
    Console.WriteLine("Tiles within a reach of 2 from (1,1): " + Format(reach));
}

static string Format(System.Collections.Generic.IEnumerable<PathNode> nodes) =>
    string.Join(" ", nodes.Select(n => $"({n.point.x},{n.point.y}):{n.travelCost}"));

/// <summary>
/// One map, cache id 0, every tile costing 1 until set otherwise; the provider owns and disposes
/// its cache.
/// </summary>
class MapProvider : IPathfinderCacheProvider, IDisposable
{
    private PathfinderCache _cache;

    public MapProvider(int width, int height)
    {
        _cache = new PathfinderCache(width, height);
        for (int i = 0; i < width * height; i++)
        {
            _cache.Array[i] = new CachePoint { travelCost = 1f, canEndMoveAt = true };
        }
    }

    public void Set(int x, int y, float travelCost)
    {
        _cache.Array[_cache.IndexOf(new int2(x, y))] = new CachePoint { travelCost = travelCost, canEndMoveAt = true };
    }

    public PathfinderCache GetCache(int cacheId, PathfinderCacheType type) => _cache;

    public sbyte GetElevation(Vector2Int point) => _cache.Array[_cache.IndexOf(new int2(point.x, point.y))].elevation;

    public void Dispose() => _cache.Dispose();
}

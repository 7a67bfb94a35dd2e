/*
 * Supplies pathfinder caches by id and type, and the elevation at a point.
 */
namespace Fennelia.Pathfinding
{
    using UnityEngine;

    public interface IPathfinderCacheProvider
    {
        PathfinderCache GetCache(int cacheId, PathfinderCacheType type);
        sbyte GetElevation(Vector2Int point);
    }
}

/*
 * Declares a disposable pathfinder that answers two kinds of query against a cache picked by id
 * and PathfinderCacheType. Path queries go from one point to another, and reach queries collect
 * the points around a point within a reach. Each query has a single form and a batched form.
 */
namespace Fennelia.Pathfinding
{
    using System;
    using System.Collections.Generic;
    using Internal;
    using Unity.Mathematics;

    public interface IPathfinder : IDisposable
    {
        IEnumerable<PathNode> PointsInPath(int cacheId, int2 from, int2 to, PathfinderCacheType cacheType = PathfinderCacheType.Default);
        IEnumerable<PathNode> PointsInPath(int cacheId, PathRequest request, PathfinderCacheType cacheType = PathfinderCacheType.Default);
        /// <summary>
        /// The batched form returns one sequence per request, in the order of the requests array.
        /// </summary>
        List<IEnumerable<PathNode>> PointsInPath(int cacheId, PathRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default);
        
        IEnumerable<PathNode> PointsInReach(int cacheId, int2 point, float reach, PathfinderCacheType cacheType = PathfinderCacheType.Default);
        IEnumerable<PathNode> PointsInReach(int cacheId, ReachRequest request, PathfinderCacheType cacheType = PathfinderCacheType.Default);
        List<IEnumerable<PathNode>> PointsInReach(int cacheId, ReachRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default);

        /// <summary>
        /// Batched reach query that returns a NativePathfinderResult instead of managed sequences.
        /// </summary>
        NativePathfinderResult PointsInReachNative(int cacheId, ReachRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default);

        /// <summary>
        /// Path query that also returns the nodes the search traveled.
        /// </summary>
        DebugResult PointsInPathDebug(int cacheId, int2 from, int2 to, PathfinderCacheType cacheType = PathfinderCacheType.Default);
    }
}

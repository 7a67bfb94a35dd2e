/*
 * Routes path and reach queries to a PointsInPath and a PointsWithinReach instance, both built
 * once from the same neighbour table, grid size, traversable elevation and cache flag. Each call
 * first asks the provider for the cache chosen by id and type, then hands that cache with the
 * request to the matching search. Single, batch, native and debug variants pick different search
 * methods, and only the single reach overload filters requests first. Dispose releases both
 * searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Fennelia.Pathfinding.Internal;

namespace Fennelia.Pathfinding
{
    public class Pathfinder : IPathfinder, IDisposable
    {
        private IPathfinderCacheProvider _provider;
        private PointsInPath _pointsInPath;
        private PointsWithinReach _pointsWithinReach;

        [Serializable]
        public struct Settings
        {
            public int2 maxDimensions;
            public int traversableElevation;
            public bool useCache;
            public bool useSquareHeuristic;
            public float squareHeuristicDistanceMultiplier;
        }

        public Pathfinder(IPathfinderCacheProvider provider, Neighbor[] neighbours, Settings settings)
        {
            _provider = provider;
            // Only the path search receives the square heuristic settings; the reach search takes
            // just the neighbours, dimensions, traversable elevation and useCache.
            _pointsInPath = new PointsInPath(neighbours, settings.maxDimensions, settings.traversableElevation, settings.useCache, settings.useSquareHeuristic, settings.squareHeuristicDistanceMultiplier);
            _pointsWithinReach = new PointsWithinReach(neighbours, settings.maxDimensions, settings.traversableElevation, settings.useCache);
        }

        public IEnumerable<PathNode> PointsInPath(int cacheId, int2 from, int2 to, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return PointsInPath(cacheId, new PathRequest(from, to), cacheType);
        }

        public IEnumerable<PathNode> PointsInPath(int cacheId, PathRequest request, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return _pointsInPath.Single(request, _provider.GetCache(cacheId, cacheType));
        }

        /// <summary>
        /// Every request in the batch shares the one cache fetched here.
        /// </summary>
        public List<IEnumerable<PathNode>> PointsInPath(int cacheId, PathRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return _pointsInPath.Multiple(requests, _provider.GetCache(cacheId, cacheType));
        }

        public IEnumerable<PathNode> PointsInReach(int cacheId, int2 point, float reach, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return PointsInReach(cacheId, new ReachRequest(point, reach), cacheType);
        }

        public IEnumerable<PathNode> PointsInReach(int cacheId, ReachRequest request, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            // A reach of 0.001 or less returns an empty sequence without fetching a cache or
            // searching; the batch overloads have no such check and pass every request on.
            if (request.Reach <= 0.001f) return Enumerable.Empty<PathNode>();
            return _pointsWithinReach.Single(request, _provider.GetCache(cacheId, cacheType));
        }

        public List<IEnumerable<PathNode>> PointsInReach(int cacheId, ReachRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return _pointsWithinReach.Multiple(requests, _provider.GetCache(cacheId, cacheType));
        }

        /// <summary>
        /// The returned NativePathfinderResult holds TempJob native lists that are freed only
        /// through its Dispose.
        /// </summary>
        public NativePathfinderResult PointsInReachNative(int cacheId, ReachRequest[] requests, PathfinderCacheType cacheType = PathfinderCacheType.Default) {
            return _pointsWithinReach.MultipleNative(requests, _provider.GetCache(cacheId, cacheType));
        }

        public DebugResult PointsInPathDebug(int cacheId, int2 from, int2 to, PathfinderCacheType cacheType = PathfinderCacheType.Default)
        {
            return _pointsInPath.Debug(new PathRequest(from, to), _provider.GetCache(cacheId, cacheType));
        }

        /// <summary>
        /// Leaves the provider and its caches undisposed.
        /// </summary>
        public void Dispose()
        {
            _pointsInPath.Dispose();
            _pointsWithinReach.Dispose();
        }
    }
}

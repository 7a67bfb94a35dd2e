/*
 * Extension helpers for PathNode arrays that treat a null or empty array as invalid. They read the
 * costs stored on the nodes and use the last node as the target.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Pathfinding
{
    public static class PathfinderExtensions
    {
        public static bool IsReachable(this PathNode[] path, float travelPoints, bool useFlooredTravelCost)
        {
            if (!GetIsValid(path))
            {
                return false;
            }

            var target = path[path.Length - 1];

            // With flooring, a target cost of 5.7 against 5 travel points counts as reachable;
            // without flooring, it does not.
            return (useFlooredTravelCost ? target.flooredTravelCost : target.travelCost) <= travelPoints;
        }

        public static bool GetIsValid(this PathNode[] path)
        {
            return path != null && path.Length > 0;
        }

        public static bool ContainsPoint(this PathNode[] path, int2 point)
        {
            // Does a linear scan over the whole array.
            return path.GetIsValid() && path.Any(x => x.point.Equals(point));
        }

        public static bool ContainsPoint(this PathNode[] path, Vector2Int point)
        {
            return ContainsPoint(path, new int2(point.x, point.y));
        }

        /// <summary>
        /// Returns false if any PathNode has a travelCost of infinity
        /// </summary>
        public static bool IsFullyTraversable(this PathNode[] path)
        {
            // Null or empty paths are not fully traversable; otherwise the loop stops at the first
            // positive or negative infinite cost.
            bool fullyTraversable = path.GetIsValid();

            if (fullyTraversable)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    if (float.IsInfinity(path[i].travelCost))
                    {
                        fullyTraversable = false;
                        break;
                    }
                }
            }
            return fullyTraversable;
        }
    }
}

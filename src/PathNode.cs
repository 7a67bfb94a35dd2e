/*
 * A grid point paired with the travel cost accumulated to reach it. Equality and hashing use only
 * the point, so two nodes at the same point with different costs compare equal.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Pathfinding {
    [Serializable]
	public struct PathNode : IEquatable<PathNode>{
        public int2 point;
        public float travelCost;
        /// <summary>
        /// Rounds down, so 2.4 gives 2.
        /// </summary>
        public float flooredTravelCost => math.floor(travelCost);

        public PathNode(int2 point, float travelCost = 0f) {
            this.point = point;
            this.travelCost = travelCost;
        }

        public bool Equals(PathNode other) {
            return point.Equals(other.point);
        }

        public override bool Equals(object obj) {
            if (obj is PathNode other) {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode() {
            return point.GetHashCode();
        }
    }
}

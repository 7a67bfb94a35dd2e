/*
 * Holds one tile's travel cost, elevation and whether a move may end there.
 */
namespace Fennelia.Pathfinding
{
    using System;

    [Serializable]
    public struct CachePoint
    {
        public float travelCost;
        public sbyte elevation;
        public bool canEndMoveAt;
    }
}

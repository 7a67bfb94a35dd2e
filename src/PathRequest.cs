/*
 * An immutable pair of start and target grid points for one path query.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Fennelia.Pathfinding
{
    public readonly struct PathRequest
    {
        public readonly int2 From;
        public readonly int2 To;

        public PathRequest(int2 from, int2 to)
        {
            From = from;
            To = to;
        }
    }


}

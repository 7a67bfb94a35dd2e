/*
 * Defines neighbour offsets for square, eight-way and hexagonal grids. Each offset carries a
 * movement cost, two narrow-pass offsets and a hex-shift flag. They are kept in static tables, and
 * one table is given to Pathfinder as its neighbour array.
 */
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Represents a single node neighbor with different properties depending on context
    /// </summary>
    public readonly struct Neighbor
    {
        public readonly int2 Offset;
        public readonly float Cost;

        /// <summary>
        /// Only diagonal entries set these, as the two orthogonal offsets beside the diagonal; for
        /// example, (-1,-1) lists (-1,0) and (0,-1), while orthogonal entries leave both zero.
        /// </summary>
        public readonly int2 NarrowPass1;
        public readonly int2 NarrowPass2;

        /// <summary>
        /// This byte is 1 on the hexagon entries with a nonzero y offset and 0 everywhere else.
        /// </summary>
        public readonly byte EnableHexShift;


        public Neighbor(int2 offset, float cost, int2 narrowPass1, int2 narrowPass2, byte enableHexShift = 0)
        {
            Offset = offset;
            Cost = cost;

            EnableHexShift = enableHexShift;
            NarrowPass1 = narrowPass1;
            NarrowPass2 = narrowPass2;
        }

        public static readonly Neighbor[] Square =
        {
            new Neighbor(new int2(-1, 0), 1.0f, int2.zero, int2.zero, 0),// neighbour left
            new Neighbor(new int2(0, -1), 1.0f, int2.zero, int2.zero, 0),// neighbour bottom
            new Neighbor(new int2(1, 0), 1.0f, int2.zero, int2.zero, 0),// neighbour right
            new Neighbor(new int2(0, 1), 1.0f, int2.zero, int2.zero, 0) // neighbour upper
        };

        /// <summary>
        /// Diagonal moves cost 1.4, close to the square root of two, so two orthogonal steps (2.0)
        /// cost more than one diagonal step.
        /// </summary>
        public static readonly Neighbor[] SquareDiagonal =
        {
            new Neighbor(new int2( -1, 0 ), 1.0f, int2.zero, int2.zero, 0), // neighbour left
            new Neighbor(new int2( -1, -1 ),1.4f, new int2( -1, 0 ), new int2( 0, -1 ), 0), // neighbour left bottom diagonal
            new Neighbor(new int2( 0, -1), 1.0f, int2.zero, int2.zero, 0), // neighbour bottom
            new Neighbor(new int2( 1, -1), 1.4f, new int2( 0, -1 ), new int2(  1, 0 ), 0), // neighbour right bottom diagonal
            new Neighbor(new int2( 1, 0 ), 1.0f, int2.zero, int2.zero, 0), // neighbour right
            new Neighbor(new int2( 1, 1 ), 1.4f, new int2( 1, 0 ), new int2( 0, 1 ), 0), // neighbour right upper diagonal
            new Neighbor(new int2( 0, 1 ), 1.0f, int2.zero, int2.zero, 0), // neighbour upper
            new Neighbor(new int2( -1, 1 ),1.4f, new int2( 0, 1 ), new int2(-1, 0), 0) //neighbour upper left diagonal
        };

        /// <summary>
        /// All six entries cost 1.0; the set includes (-1,-1) and (-1,1) but has no (1,1) or
        /// (1,-1).
        /// </summary>
        public static readonly Neighbor[] Hexagon =
        {
			new Neighbor(new int2(0, 1), 1.0f, int2.zero, int2.zero, 1),
			new Neighbor(new int2(1, 0), 1.0f, int2.zero, int2.zero, 0),
			new Neighbor(new int2(0, -1), 1.0f, int2.zero, int2.zero, 1),
            new Neighbor(new int2(-1, -1), 1.0f, int2.zero, int2.zero, 1),
			new Neighbor(new int2(-1, 0), 1.0f, int2.zero, int2.zero, 0),
			new Neighbor(new int2(-1, 1), 1.0f, int2.zero, int2.zero, 1)
        };
    }
}

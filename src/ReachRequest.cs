/*
 * Immutable pairing of a grid point with a float reach, queued by PointsWithinReach.
 */
namespace Fennelia.Pathfinding
{
	using Unity.Mathematics;

	public readonly struct ReachRequest
	{
		public readonly int2 Point;
		public readonly float Reach;

		public ReachRequest(int2 point, float reach)
		{
			this.Point = point;
			this.Reach = reach;
		}
	}
}

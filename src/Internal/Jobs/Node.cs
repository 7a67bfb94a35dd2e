/*
 * A* search node identified by its grid point: nodes sort by total cost G + H with ties going to
 * the lower H, while equality and hashing use Point alone.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
	using Unity.Mathematics;
	using System;

	public struct Node : IEquatable<Node>, IComparable<Node>
	{
		public int2 Point;
		public float GCost;
		public float HCost;
		public int2 Origin;
		
		/// <summary>
		/// Both costs start at zero until assigned.
		/// </summary>
		public Node(int2 point, int2 origin)
		{
			Point = point;
			Origin = origin;
			GCost = 0;
			HCost = 0;
		}

		public int CompareTo(Node other)
		{
			int compare = FCost().CompareTo(other.FCost());
			
			if (compare == 0)
			{
				compare = HCost.CompareTo(other.HCost);
			}

			return compare;
		}
		
		public bool Equals(Node other)
		{
			return math.all(Point == other.Point);
		}

		public float FCost()
		{
			return GCost + HCost;
		}
		
		public override int GetHashCode()
		{
			return Point.GetHashCode();
		}
	}
}

/*
 * Pairs a found path with the nodes its search traveled, for debugging.
 */
namespace Fennelia.Pathfinding.Internal
{
    using Fennelia.Pathfinding.Internal.Jobs;

    public struct DebugResult
    {
        public PathNode[] path;
        public Node[] traveledNodes;
    }
}

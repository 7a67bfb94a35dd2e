using Unity.Collections;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Owns two TempJob lists, so Dispose must be called soon after the job work that fills them,
    /// or the allocations leak.
    /// </summary>
    public class NativePathfinderResult : System.IDisposable
    {
        public NativeList<int2> segments;
        public NativeList<PathNode> nodes;

        public NativePathfinderResult(int maxSegments, int maxNodes)
        {
            segments = new NativeList<int2>(maxSegments, Allocator.TempJob);
            nodes = new NativeList<PathNode>(maxNodes, Allocator.TempJob);
        }

        public void Dispose()
        {
            segments.Dispose();
            nodes.Dispose();
        }
    }
}

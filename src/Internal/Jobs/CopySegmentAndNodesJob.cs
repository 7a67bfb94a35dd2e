/*
 * Compacts the node runs of several requests into one contiguous output. Each of the first
 * requestCount incoming segments is read as a start index and a length into incomingNodes. Its
 * nodes are appended at the running cursor nodeCount[0], and a new segment is recorded at
 * segmentCount[0]. Both cursors live in one-element arrays, so their starting values come from the
 * caller and their final values can be read back afterward.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;
    using Unity.Mathematics;

    [BurstCompile]
    public struct CopySegmentAndNodesJob : IJob
    {
        public int requestCount;
        
        [ReadOnly]
        public NativeArray<int2> incomingSegments;
        [WriteOnly]
        public NativeArray<int2> outgoingSegments;
        public NativeArray<int> segmentCount;

        [ReadOnly]
        public NativeArray<PathNode> incomingNodes;
        [WriteOnly]
        public NativeArray<PathNode> outgoingNodes;
        public NativeArray<int> nodeCount;

        public void Execute()
        {
            for (int i = 0; i < requestCount; i++)
            {
                var segment = incomingSegments[i];
                // Where this request's nodes begin in outgoingNodes, captured before the cursor
                // moves.
                var initStartIndex = nodeCount[0];
                for (int j = segment.x; j < segment.x + segment.y; j++)
                {
                    outgoingNodes[nodeCount[0]] = incomingNodes[j];
                    nodeCount[0]++;
                }

                // Stores the start index and the cursor after the copy. For example, a first
                // segment (5,3) copies nodes 5 to 7 into 0 to 2 and stores (0,3).
                outgoingSegments[segmentCount[0]] = new int2(initStartIndex, nodeCount[0]);
                segmentCount[0]++;
            }
        }
    }
}

/*
 * Parallel job that copies each incoming element to the same index of outgoing.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;

    [BurstCompile]
    public struct CopyJob<T> : IJobParallelFor where T : struct
    {
        [ReadOnly]
        public NativeArray<T> incoming;
        [WriteOnly]
        public NativeArray<T> outgoing;

        public void Execute(int index)
        {
            // Outgoing must be at least as long as the count the job is scheduled with.
            outgoing[index] = incoming[index];
        }
    }
}

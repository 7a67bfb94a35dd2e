// Stand-in for the Unity engine's Unity.Jobs and Unity.Burst: Schedule runs the job at once on
// the calling thread, so Complete has nothing left to wait for.
using System;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T job) where T : struct, IJob
        {
            job.Execute();
            return default;
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                job.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}

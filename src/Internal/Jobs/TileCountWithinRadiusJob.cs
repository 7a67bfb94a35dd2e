/*
 * Estimates how many grid tiles lie within the radius of each ReachRequest and returns their sum.
 * Run copies the requests into native memory and counts them in parallel with this job. It then
 * completes that job, sums the counts with a single-threaded job, and disposes all three temporary
 * arrays before returning.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;
    using Unity.Mathematics;

    [BurstCompile]
    public struct TileCountWithinRadiusJob : IJobParallelFor
    {
        [ReadOnly] 
        public NativeArray<ReachRequest> requests;
        [WriteOnly] 
        public NativeArray<int> tileCounts;

        public void Execute(int index)
        {
            tileCounts[index] = GaussCircleProblem(requests[index].Reach);
        }

        /// <summary>
        /// Counts lattice points by eight-fold symmetry. One octant's strips beyond the inscribed
        /// square are counted and multiplied by eight, then the square interior and the axes are
        /// added. For example, radius 2 gives 0*8 + 4 + 9 = 13.
        /// </summary>
        static int GaussCircleProblem(float radius)
        {
            var totalTiles = 0f;
            var horizontalLength = 0d;
            // Half side of the inscribed square, r/√2.
            var squareHalfSide = math.sqrt(radius * radius / 2f);

            var y = (int) squareHalfSide;
            while (y <= radius)
            {
                // Adds the row width from the previous pass, so the first pass adds 0 and the
                // width computed after y passes the radius is never added.
                totalTiles += (int) horizontalLength;
                y += 1;
                horizontalLength = math.sqrt(radius * radius - y * y);
            }

            totalTiles *= 8f;
            totalTiles += 4f * math.floor(squareHalfSide) * math.floor(squareHalfSide);
            // Four axis arms of the whole tiles within radius plus the centre tile.
            totalTiles += 4f * math.floor(radius) + 1f;

            return (int) math.round(totalTiles);
        }
        
        /// <summary>
        /// Adds every per-request count into result[0] on one thread.
        /// </summary>
        private struct TileCountSumJob : IJob
        {
            [ReadOnly] 
            public NativeArray<int> tileCounts;
            [WriteOnly]
            public NativeArray<int> result;
            
            public void Execute()
            {
                var sum = 0;

                for (int i = 0; i < tileCounts.Length; i++)
                {
                    sum += tileCounts[i];
                }

                result[0] = sum;
            }
        }

        public static int Run(ReachRequest[] requests)
        {
            var requestsArray = new NativeArray<ReachRequest>(requests, Allocator.TempJob);
            var tileCountsArray = new NativeArray<int>(requests.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            var sumArray = new NativeArray<int>(1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

            var calculateTileCountsForEachRequestJob = new TileCountWithinRadiusJob
            {
                requests = requestsArray, tileCounts = tileCountsArray
            };

            // Completing this job here lets the sum job read every count.
            var firstHandle = calculateTileCountsForEachRequestJob.Schedule(requestsArray.Length, 32);
            firstHandle.Complete();

            var sumJob = new TileCountSumJob
            {
                tileCounts = tileCountsArray, result = sumArray
            };

            var sumJobHandle = sumJob.Schedule();
            sumJobHandle.Complete();

            var result = sumArray[0];

            requestsArray.Dispose();
            tileCountsArray.Dispose();
            sumArray.Dispose();

            return result;
        }
    }
}

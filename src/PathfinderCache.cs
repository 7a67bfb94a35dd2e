/*
 * A flat, row-major grid of CachePoint values, sized width by height and held in persistent native
 * memory, with helpers that turn grid points into array indices.
 */
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace Fennelia.Pathfinding
{
    public struct PathfinderCache : System.IDisposable
    {
        private readonly int2 _dimensions;
        public readonly int2 Dimensions => _dimensions;
        [ReadOnly] public NativeArray<CachePoint> Array;
        private bool _isValid;
        public bool isValid
        {
            readonly get { return _isValid; }
            private set { _isValid = value; }
        }

        public PathfinderCache(int width, int height)
        {
            _dimensions = new int2(width, height);
            Array = new NativeArray<CachePoint>(width * height, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            _isValid = true;
        }

        public int IndexOf(int2 point)
        {
            // There is no bounds check: (5,2) on a 10-wide grid gives 2*10+5 = 25, and an x past
            // the width lands in the next row.
            return point.y * Dimensions.x + point.x;
        }
        public int IndexOfClamped(int2 point)
        {
            // Each axis is clamped first, so (-3,12) on a 10x10 grid maps to (0,9), which is index
            // 90.
            return clamp(point.y, 0, Dimensions.y - 1) * Dimensions.x + clamp(point.x, 0, Dimensions.x - 1);
        }

        public void Dispose()
        {
            if (Array.IsCreated)
            {
                Array.Dispose();
            }

            isValid = false;
        }
    }
}

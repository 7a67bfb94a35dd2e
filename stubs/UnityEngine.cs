// Stand-in for the Unity engine's UnityEngine types that src/ uses.
using System;

namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
    }
}

/*
 * Splits an array into consecutive ArraySegment views over the same array, each chunkMaxSize long
 * except a shorter final one.
 */
using System.Collections.Generic;

namespace Fennelia.Pathfinding.Internal
{
    using System;
    
    public static class PathfindingExtensions
    {
        public static List<ArraySegment<T>> AsChunks<T>(this T[] source, int chunkMaxSize)
        {
            // Example: 10 items with size 4 give 2 full chunks and remainder 2, so segments cover
            // 0-3, 4-7 and 8-9; an empty array gives an empty list.
            int fullListCount = source.Length / chunkMaxSize;
            int remainder = source.Length % chunkMaxSize;
            List<ArraySegment<T>> chunks = new List<ArraySegment<T>>(fullListCount + 1);
            
            int offset = 0;
            
            for (int i = 0; i < fullListCount; i++)
            {
                chunks.Add(new ArraySegment<T>(source, offset, chunkMaxSize));
                offset += chunkMaxSize;
            }

            if (remainder > 0)
            {
                chunks.Add(new ArraySegment<T>(source, offset, remainder));
            }
            
            return chunks;
        }
    }
}

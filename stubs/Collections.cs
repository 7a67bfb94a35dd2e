// Stand-in for the Unity engine's Unity.Collections: only what src/ calls. Like Unity's, the
// containers are structs whose copies share one storage, so a job's copy writes what the caller reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IEnumerable<T>, IDisposable where T : struct
    {
        private T[] _items;

        /// <summary>
        /// This stub ignores options and always gives zeroed storage, while Unity leaves the
        /// contents unset for UninitializedMemory.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            _items = (T[])array.Clone();
        }

        public int Length => _items.Length;
        public bool IsCreated => _items != null;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        /// <summary>
        /// A source longer than this array has only its first Length items copied in this stub,
        /// where Unity throws when the lengths differ.
        /// </summary>
        public void CopyFrom(T[] array) => Array.Copy(array, _items, _items.Length);
        public NativeSlice<T> Slice(int start, int length) => new NativeSlice<T>(_items, start, length);
        public void Dispose()
        {
            if (_items == null)
                throw new ObjectDisposedException(nameof(NativeArray<T>));
            _items = null;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A view into a NativeArray's storage: it reads what the array holds when it is enumerated.
    /// </summary>
    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] _items;
        private readonly int _start;
        private readonly int _length;

        internal NativeSlice(T[] items, int start, int length)
        {
            _items = items;
            _start = start;
            _length = length;
        }

        public T[] ToArray() => new ArraySegment<T>(_items, _start, _length).ToArray();

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = _start; i < _start + _length; i++)
                yield return _items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        private List<T> _items;

        public NativeList(int initialCapacity, Allocator allocator)
        {
            _items = new List<T>(initialCapacity);
        }

        public int Length => _items.Count;
        public void Add(T value) => _items.Add(value);
        public void Clear() => _items.Clear();
        public T[] ToArray() => _items.ToArray();
        public void Dispose() => _items = null;
    }

    public struct NativeParallelHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        private Dictionary<TKey, TValue> _items;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            _items = new Dictionary<TKey, TValue>(capacity);
        }

        public bool TryAdd(TKey key, TValue value) => _items.TryAdd(key, value);
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public void Clear() => _items.Clear();
        public void Dispose() => _items = null;
    }
}

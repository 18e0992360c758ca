// Stands in for Unity.Collections.NativeArray and Allocator: an array copied from managed memory.
namespace Unity.Collections
{
    public enum Allocator { Temp = 2 }

    public struct NativeArray<T> where T : struct
    {
        readonly T[] items;
        /// <summary>
        /// The allocator argument is ignored here, unlike Unity, where it sets how long the array's
        /// memory lives and the array must be disposed.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        internal T[] ToArray() => (T[])items.Clone();
    }
}

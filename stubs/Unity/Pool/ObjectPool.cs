// Stands in for UnityEngine.Pool.ObjectPool: hands out released objects before making new ones, up to a
// kept maximum; beyond it released objects are destroyed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> create;
        readonly Action<T> onGet, onRelease, onDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        /// <summary>
        /// maxSize is not checked. Unity throws an ArgumentException when it is 0 or less, while
        /// this stub then destroys every released object.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            (onGet, onRelease, onDestroy, this.collectionCheck, this.maxSize) = (actionOnGet, actionOnRelease, actionOnDestroy, collectionCheck, maxSize);
            inactive = new Stack<T>(defaultCapacity);
        }

        public int CountAll { get; private set; }

        public T Get()
        {
            T item;
            if (inactive.Count == 0) { item = create(); CountAll++; }
            else item = inactive.Pop();
            onGet?.Invoke(item);
            return item;
        }

        public void Release(T element)
        {
            if (collectionCheck && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            onRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element);
            else { CountAll--; onDestroy?.Invoke(element); }
        }
    }
}

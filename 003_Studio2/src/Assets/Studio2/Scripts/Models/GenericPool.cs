/*
 * Thin wrapper over Unity's ObjectPool. InitializeEntries must run before Get, Return or
 * PoolCount, because all of them use the pool it builds.
 */
using UnityEngine.Pool;

namespace Studio2.Scripts.Models
{
    public class GenericPool<T> where T : class
    {
        private ObjectPool<T> _pool;

        public GenericPool(int initialPoolCount = 0)
        {
        }

        public void Clear()
        {
            
        }

        public void InitializeEntries(System.Func<T> objectGenerator, System.Action<T> resetEntry, System.Action<T> destroyEntry, int  initialCount)
        {
            // Collection checks are on, the default capacity is 10, and at most 10000 released
            // items are kept; releasing past that runs destroyEntry.
            _pool = new ObjectPool<T>(objectGenerator, null, resetEntry, destroyEntry, true, 10, 10000);
        }

        public T Get()
        {
            return _pool.Get();
        }

        public void Return(T item)
        {
            _pool.Release(item);
        }

        public int PoolCount => _pool.CountAll;
    }
}

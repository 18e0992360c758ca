/*
 * Variant of the instancer that recycles entry views through a GenericPool instead of
 * instantiating and destroying them. SetSharedPool must be called before any entry is created. It
 * wires the pool to build new views through the base instantiation, to park released views
 * detached and inactive, and to destroy the views it discards. Views taken from the pool are
 * re-parented under this container, and removed entries go back to the pool unless destruction is
 * forced.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio2.Scripts.Models
{
    public class PoolEntryGenericInstancer<T> : EntryGenericInstancer<T> where  T: class, IViewGeneric
    {
        protected GenericPool<T> sharedGenericPool { get; private set; }

        private Transform poolParent;

        public void SetSharedPool(GenericPool<T> genericPool)
        {
            sharedGenericPool = genericPool;
            sharedGenericPool.InitializeEntries(CreateNewEntry, ResetEntry, ForceDestroyItem, 10);
        }

        public void ClearEntries()
        {
            // Force-destroys every current entry instead of pooling it and drops the data source,
            // then clears the pool.
            Dispose(true);
            sharedGenericPool?.Clear();
        }

        private T CreateNewEntry()
        {
            IViewGeneric entry = base.InstantiateEntry();
            entry.gameObject.SetActive(true);
            return entry as T;
        }

        private void ResetEntry(IViewGeneric item)
        {
            item.gameObject.SetActive(false);
            item.gameObject.name = prefab.gameObject.name + "_Clone";
            // Parked views are detached to the scene root, so destroying this container does not
            // destroy them along with it.
            item.gameObject.transform.SetParent(null, false);
            item.gameObject.transform.SetAsLastSibling();
        }
        
        private void ForceDestroyItem(IViewGeneric listItem)
        {
            if (listItem == null)
                return;
                
            Destroy(listItem.gameObject);
        }

        protected override IViewGeneric InstantiateEntry(object value = null)
        {
            IViewGeneric entry = sharedGenericPool.Get() as IViewGeneric;
            entry.gameObject.name = ENTRY_PREFIX + prefab.gameObject.name;
            
            entry.gameObject.transform.SetParent(container, false);
            entry.gameObject.transform.localScale = Vector3.one;
            entry.gameObject.SetActive(true);
            return entry;
        }

        protected override void DestroyItem(object listItem, bool forceDestroy = false)
        {
            IViewGeneric viewEntry = GuardForEntry(listItem);
            if (viewEntry == null)
                return;

            if (!forceDestroy)
            {
                sharedGenericPool.Return(viewEntry as T);
            }
            else
            {
                ForceDestroyItem(viewEntry);
            }
            
            viewEntry.OnEntryDestroyed();
            OnEntryToBeDestroyed(viewEntry);
            
            objectToGameObject.Remove(listItem);
        }
    }
}

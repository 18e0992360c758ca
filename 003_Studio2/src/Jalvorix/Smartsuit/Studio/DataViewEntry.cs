using System;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// T must be a reference type so the object overload can cast with as.
    /// </summary>
    public abstract class DataViewEntry<T> : MonoBehaviour, IViewGeneric<T> where T : class
    {
        private T _value;

        protected abstract string ViewName { get; }

        public T value => _value;

        public Type GetDataType()
        {
            // Returns the declared T, not the runtime type of the stored value.
            return typeof(T);
        }

        /// <summary>
        /// FOR EXCEPTIONAL CASES
        /// If you have boolean flags when specific datatime should be passed.
        /// Otherwise, try not to initialize with multiple data values
        /// </summary>
        public virtual void InitializeData(T setup)
        {
            _value = setup;
            // This appends on every call, so initializing twice adds the suffix twice.
            gameObject.name += "_" + ViewName;
            OnEntryStart();
        }

        public void InitializeData(object value)
        {
            // A value of another type becomes null through as instead of throwing.
            InitializeData(value as T);
        }

        protected virtual void OnEntryStart()
        {
            // called at start of the view initialization
        }

        public virtual void OnEntryDestroyed()
        {
            // called when the view is destroyed
        }

        public bool IsFirstEntry => transform.GetSiblingIndex() == 0;
        /// <summary>
        /// Needs a parent transform, while IsFirstEntry does not.
        /// </summary>
        public bool IsLastEntry => transform.GetSiblingIndex() == transform.parent.childCount - 1;
    }
}

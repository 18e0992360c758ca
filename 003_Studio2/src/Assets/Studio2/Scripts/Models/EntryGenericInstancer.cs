/*
 * Keeps a typed list of the views an instancer creates so they can be counted and handled as T.
 * The base create and destroy hooks cast each view to T, add it to or remove it from the list,
 * then call typed overloads that subclasses can override.
 */
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using UnityEngine;

namespace Studio2.Scripts.Models
{
    public abstract class EntryGenericInstancer<T>: ObjectGenericInstancer, IEntryGenericInstancer where T: class
    {
        protected readonly List<T> entries = new List<T>();
        
        protected override void OnEntryToBeCreated(IViewGeneric entry)
        {
            base.OnEntryToBeCreated(entry);
            entries.Add(entry as T);
            OnEntryToBeCreated(entry as T);
        }
        
        protected virtual void OnEntryToBeCreated(T entry)
        {
    
        }

        protected override void OnEntryToBeDestroyed(IViewGeneric entry)
        {
            base.OnEntryToBeDestroyed(entry);
            OnEntryToBeDestroyed(entry as T);
        }

        protected virtual void OnEntryToBeDestroyed(T entry)
        {
            // A view that is not a T casts to null here and leaves the list as it is.
            if (entry == null)
                return;
            entries.Remove(entry);
        }

        public bool HasVisibleEntries()
        {
            return entries.Count > 0;
        }

        public virtual int GetEntriesCount()
        {
            return entries.Count;
        }
    }
}

/*
 * Collects the items of several event lists into one list. Each linked list is added at most once:
 * its current items are appended and its add and remove events are forwarded, so the combined list
 * follows later changes. Listeners are told about each list that is linked or unlinked. Unlinking
 * removes that list's items and its handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    public class MultipleLinkedEventList<T> : EventList<T> // Creates a list that is linked to multiple different lists
    {
        private readonly List<IEventList> linkedLists = new List<IEventList>();
        public EventHandler<IEventList> onLinkedListAdded;
        public EventHandler<IEventList> onLinkedListRemoved;
        
        public virtual void AddLinkedList(EventList<T> listToLink)
        {
            if (linkedLists.Contains(listToLink)) return;
            linkedLists.Add(listToLink);

            AddRange(listToLink);

            listToLink.onItemAdded += ListToLink_onItemAdded;
            listToLink.onItemRemoved += ListToLink_onItemRemoved;

            onLinkedListAdded?.Invoke(this, listToLink);
        }

        public virtual void AddLinkedList<G>(EventList<G> listToLink) where G : T
        {
            if (linkedLists.Contains(listToLink)) return;
            linkedLists.Add(listToLink);

            // The cast through object turns each G into T, which the constraint G : T allows; the
            // event lambdas apply the same cast to forwarded items.
            AddRange(listToLink.ConvertAll(x => (T)(object)x));

            listToLink.onItemAdded += (s, e) => ListToLink_onItemAdded(s, (T)(object)e);
            listToLink.onItemRemoved += (s, e) => ListToLink_onItemRemoved(s, (T)(object)e);
            
            
            onLinkedListAdded?.Invoke(this, listToLink);
        }
        
        public virtual void RemoveLinkedList(EventList<T> listToUnlink)
        {
            if (!linkedLists.Contains(listToUnlink)) return;
            
            linkedLists.Remove(listToUnlink);

            // Items are removed by value, and only when they are still present in the combined
            // list.
            foreach(T item in listToUnlink)
            {
                if (Contains(item))
                {
                    Remove(item);
                }
            }
            
            listToUnlink.onItemAdded -= ListToLink_onItemAdded;
            listToUnlink.onItemRemoved -= ListToLink_onItemRemoved;

            onLinkedListRemoved?.Invoke(this, listToUnlink);
        }

        public virtual void RemoveAllAndClear()
        {
            // A copy is iterated because RemoveLinkedList removes from linkedLists while the loop
            // runs.
            foreach (EventList<T> listToUnlink in linkedLists.ToList())
            {
                RemoveLinkedList(listToUnlink);
            }
            Clear();
        }

        private void ListToLink_onItemAdded(object sender, T addedItem)
        {
            Add(addedItem);
        }

        private void ListToLink_onItemRemoved(object sender, T removedItem)
        {
            Remove(removedItem);
        }
    }
}

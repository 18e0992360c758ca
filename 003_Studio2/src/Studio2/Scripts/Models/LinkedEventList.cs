/*
 * Mirrors one other event list. It copies the source's items, then replays each insert, removal
 * and move at the same indices and forwards the multi-item syncing flag. Linking again or
 * unlinking first clears the copy and detaches the handlers, so only one source is followed at a
 * time.
 */
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    public class LinkedEventList<T>: EventList<T>, ILinkedEventList
    { 
        private IReadOnlyEventList<T> _listToLink;

        public void LinkTo(IReadOnlyEventList listToLink)
        {
            LinkTo(listToLink as IReadOnlyEventList<T>);
        }

        public void LinkTo(IReadOnlyEventList<T> listToLink)
        {
            UnLinkAndClear();
    
            // Items are copied before the handlers are attached, so the index in each later event
            // matches the index in this copy. For example, after three items are copied, an insert
            // at 1 in the source becomes Insert(1, value) here.
            AddRange(listToLink);
            _listToLink = listToLink;
            _listToLink.onObjectAddedAt += ListToLink_onObjectAddedAt;
            _listToLink.onObjectRemovedAt += ListToLink_onObjectRemovedAt;
            _listToLink.onObjectMoved += ListToLink_onObjectMoved;
            _listToLink.onMultipleItemSyncing += ListToLink_onMultipleItemSyncing;

        }

        public void UnLinkAndClear()
        {
            Clear();   

            if(_listToLink != null)
            {
                _listToLink.onObjectAddedAt -= ListToLink_onObjectAddedAt;
                _listToLink.onObjectRemovedAt -= ListToLink_onObjectRemovedAt;
                _listToLink.onObjectMoved -= ListToLink_onObjectMoved;
                _listToLink.onMultipleItemSyncing -= ListToLink_onMultipleItemSyncing;
                _listToLink = null;                
            } 
        }
        
        private void ListToLink_onObjectRemovedAt(object sender, EventArgsObjectIndex<object> e)
        {
            RemoveAt(e.index);
        }

        private void ListToLink_onObjectAddedAt(object sender, EventArgsObjectIndex<object> e)
        {
            Insert(e.index, e.value);
        }

        private void ListToLink_onObjectMoved(object sender, EventArgsMovedObject<object> e)
        {
            MoveObject(e.previousIndex, e.nextIndex);
        }

        private void ListToLink_onMultipleItemSyncing(object sender, bool e)
        {
            RaiseOnMultipleItemSyncing(e);
        }
    }
}

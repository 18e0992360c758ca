/*
 * Non-generic contract for collections that announce adds, removals, indexed changes and moves
 * with object payloads, plus bulk-sync signals and the element type.
 */
using System;
using System.Collections;

namespace Entities.Abstractions.Generics {
	public interface IEventCollection : ICollection {
		event EventHandler<object> onObjectAdded;
		event EventHandler<object> onObjectRemoved;
		event EventHandler<Events.EventArgsObjectIndex<object>> onObjectAddedAt;
		event EventHandler<Events.EventArgsObjectIndex<object>> onObjectRemovedAt;
		event EventHandler<Events.EventArgsMovedObject<object>> onObjectMoved;
		event EventHandler<bool> onMultipleItemSyncing;
		Type GetDataType();
	}
}

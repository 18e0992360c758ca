/*
 * Read-only collection declaring events that pass along the item added or removed.
 */
using System;
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IReadOnlyEventCollection<T> : IEventCollection, IReadOnlyCollection<T> {
		event EventHandler<T> onItemAdded;
		event EventHandler<T> onItemRemoved;
		new int Count { get; }
	}
}

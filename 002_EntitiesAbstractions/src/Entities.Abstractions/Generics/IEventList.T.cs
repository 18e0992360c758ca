/*
 * Writable event list; its new members settle ambiguities between IList<T>, the read-only list and
 * IEventList.
 */
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IEventList<T> : IEventCollection<T>, IReadOnlyEventList<T>, IList<T>, IEventList {
		new int Count { get; }
		new T this[int index] { get; set; }
		new void Clear();
		new void RemoveAt(int index);
	}
}

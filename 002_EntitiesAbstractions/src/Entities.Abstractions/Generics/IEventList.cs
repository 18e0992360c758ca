/*
 * Non-generic list contract adding object-typed add, insert, remove, clear, positional access and
 * MoveObject to the read-only event list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IEventList : IReadOnlyEventList, IList {
		new object this[int index] { get; }
		void Add(object value);
		new void Clear();
		void Insert(int index, object value);
		void Remove(object value);
		void RemoveAt(int index);
		void MoveObject(int from, int to);
	}
}

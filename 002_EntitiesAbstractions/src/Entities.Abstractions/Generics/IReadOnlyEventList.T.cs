/*
 * Typed read-only event list that redeclares Count and the indexer, settling which inherited
 * generic or non-generic member applies.
 */
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IReadOnlyEventList<T> : IReadOnlyEventCollection<T>, IReadOnlyList<T>,
		IReadOnlyEventList {
		new int Count { get; }
		new T this[int index] { get; }
	}
}

/*
 * Writable event collection; its new Count settles the inherited Count ambiguity.
 */
using System;
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IEventCollection<T> : IReadOnlyEventCollection<T>, ICollection<T> {
		new int Count { get; }
	}
}

/*
 * Event collection whose bulk add pushes a whole sequence.
 */
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {
	public interface IEventStack<T> : IEventCollection<T> {
		void AddRange(IEnumerable<T> items);
	}
}

/*
 * Adds positional read access, returning elements as object, to the event collection.
 */
namespace Entities.Abstractions.Generics {
	public interface IReadOnlyEventList : IEventCollection {
		object this[int index] { get; }
	}
}

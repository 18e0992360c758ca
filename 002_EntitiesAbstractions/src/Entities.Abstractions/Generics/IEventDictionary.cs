/*
 * Keyed event collection over K that also announces added or removed key/value pairs and values
 * changed by key.
 */
using System;
using System.Collections.Generic;

namespace Entities.Abstractions.Generics {

	public interface IEventDictionary<K, T> : IEventCollection<K> {
		event EventHandler<KeyValuePair<K, T>> onKeyValuePairAdded;
		event EventHandler<KeyValuePair<K, T>> onKeyValuePairRemoved;
		event EventHandler<K> onValueChanged;
	}
}

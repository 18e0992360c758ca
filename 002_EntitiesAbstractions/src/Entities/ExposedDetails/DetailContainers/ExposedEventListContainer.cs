/*
 * Wraps an IEventList for the details panel, showing each item as a nested class container and
 * passing edits through to the list. After every add, insert, remove or move, Refresh rebuilds all
 * child details from scratch. This keeps each child's index equal to its position in the list.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;

namespace Entities.ExposedDetails.DetailContainers {
    /// <summary>An event list shown as its items, which the details panel may add, remove and reorder.</summary>
    public class ExposedEventListContainer : ExposedContainer {
        private readonly IEventList _list;

        public bool isModifiable => !_list.IsReadOnly && !_list.IsFixedSize;
        /// <summary>
        /// Reordering needs at least two items, on top of the list being modifiable.
        /// </summary>
        public bool isReorderable => isModifiable && _list.Count > 1;

        /// <summary>The concrete types an added item may have: the item type and its subclasses.</summary>
        public Type[] instanceTypes { get; }

        public ExposedEventListContainer(string name, IEventList list) : base(name) {
            _list = list;
            // The first generic argument of the list's runtime type is taken as the item type. A
            // non-generic list falls back to object.
            var itemType = list.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
            // Only the item type's own assembly is searched. Only types with a public
            // parameterless constructor qualify, since the panel needs to create them empty.
            instanceTypes = itemType.Assembly.GetTypes()
                .Where(t => itemType.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                .ToArray();
            Refresh();
        }

        public override object GetValue() => _list;

        public override bool IsReadOnly() => !isModifiable;

        public void Add(object value) {
            _list.Add(value);
            Refresh();
        }

        public void Insert(int index, object value) {
            _list.Insert(index, value);
            Refresh();
        }

        public void RemoveAt(int index) {
            _list.RemoveAt(index);
            Refresh();
        }

        public void Move(int from, int to) {
            _list.MoveObject(from, to);
            Refresh();
        }

        private void Refresh() {
            nestedDetails.Clear();
            for (var i = 0; i < _list.Count; i++)
                nestedDetails.Add(new ExposedClassContainer($"{_list[i]?.GetType().Name} {i}", _list[i]) { index = i });
        }
    }
}

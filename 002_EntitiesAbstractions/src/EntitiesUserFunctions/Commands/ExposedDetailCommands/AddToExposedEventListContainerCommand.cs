/*
 * Appends a value to an exposed event list as an undoable step. Before adding, Do records the
 * list's count as the new item's index, and Undo removes the item at that index.
 */
using Entities.ExposedDetails.DetailContainers;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    public class AddToExposedEventListContainerCommand : ICommand {
        private readonly ExposedEventListContainer _container;
        private readonly object _value;
        private int _index;

        public AddToExposedEventListContainerCommand(ExposedEventListContainer container, object value) {
            _container = container;
            _value = value;
        }

        public void Do() {
            _index = _container.nestedDetails.Count;
            _container.Add(_value);
        }

        public void Undo() => _container.RemoveAt(_index);
    }
}

/*
 * Removes an item from an exposed event list by index and keeps it so Undo can insert it back at
 * the same index.
 */
using System.Collections;
using Entities.ExposedDetails.DetailContainers;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    public class RemoveFromExposedEventListContainerCommand : ICommand {
        private readonly ExposedEventListContainer _container;
        private readonly int _index;
        private object _removed;

        public RemoveFromExposedEventListContainerCommand(ExposedEventListContainer container, int index) {
            _container = container;
            _index = index;
        }

        public void Do() {
            // The list value is read through IList to capture the item before RemoveAt drops it.
            _removed = ((IList)_container.GetValue())[_index];
            _container.RemoveAt(_index);
        }

        public void Undo() => _container.Insert(_index, _removed);
    }
}

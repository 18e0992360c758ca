/*
 * Moves an exposed event list item between two indices. Undo moves it back from the target index
 * to the source index, which restores the order when nothing else has changed the list.
 */
using Entities.ExposedDetails.DetailContainers;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    public class MoveInExposedEventListContainerCommand : ICommand {
        private readonly ExposedEventListContainer _container;
        private readonly int _from;
        private readonly int _to;

        public MoveInExposedEventListContainerCommand(ExposedEventListContainer container, int from, int to) {
            _container = container;
            _from = from;
            _to = to;
        }

        public void Do() => _container.Move(_from, _to);

        public void Undo() => _container.Move(_to, _from);
    }
}

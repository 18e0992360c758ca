/*
 * Renames an entity through its Rename method. Do captures the name in effect just before the
 * rename, and Undo renames the entity back to it.
 */
using Entities;

namespace EntitiesUserFunctions.Commands {
    public class RenameEntityCommand : ICommand {
        private readonly Entity _entity;
        private readonly string _name;
        private string _previousName;

        public RenameEntityCommand(Entity entity, string name) {
            _entity = entity;
            _name = name;
        }

        public void Do() {
            _previousName = _entity.name;
            _entity.Rename(_name);
        }

        public void Undo() => _entity.Rename(_previousName);
    }
}

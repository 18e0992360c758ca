/*
 * Removes a component from its entity. Do records that entity at removal time so Undo can add the
 * same component instance back to it.
 */
using Entities;
using Entities.Components;

namespace EntitiesUserFunctions.Commands {
    public class RemoveComponentCommand : ICommand {
        private readonly EntityComponent _component;
        private Entity _entity;

        public RemoveComponentCommand(EntityComponent component) {
            _component = component;
        }

        public void Do() {
            _entity = _component.entity;
            _entity.RemoveComponent(_component);
        }

        public void Undo() => _entity.AddComponent(_component);
    }
}

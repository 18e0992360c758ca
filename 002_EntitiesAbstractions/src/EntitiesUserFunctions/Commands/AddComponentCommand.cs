/*
 * Adds a component of the given type; Undo removes the exact instance that the last Do created, so
 * Do must come first.
 */
using System;
using Entities;
using Entities.Components;

namespace EntitiesUserFunctions.Commands {
    public class AddComponentCommand : ICommand {
        private readonly Entity _entity;
        private readonly Type _type;
        private EntityComponent _added;

        public AddComponentCommand(Entity entity, Type type) {
            _entity = entity;
            _type = type;
        }

        public void Do() => _added = _entity.AddComponent(_type);

        public void Undo() => _entity.RemoveComponent(_added);
    }
}

/*
 * Makes an entity a character: Do reuses or adds a humanoid, maps its bones and takes the current
 * pose as the reference pose, then adds an animatable component if none exists. Undo removes only
 * the components that Do added.
 */
using Entities;
using Entities.Components;
using Entities.Components.Animation;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Makes an imported hierarchy a character: a humanoid bound by bone names, in its current (reference)
    /// pose, and animatable.</summary>
    public class CharacterizeCommand : ICommand {
        private readonly Entity _entity;
        /// <summary>
        /// Null when the entity already had a humanoid, so Undo keeps that one.
        /// </summary>
        private HumanoidComponent _addedHumanoid;
        private AnimatableComponent _addedAnimatable;

        public CharacterizeCommand(Entity entity) {
            _entity = entity;
        }

        public void Do() {
            if (!_entity.TryGetComponent<HumanoidComponent>(out var humanoid))
                humanoid = _addedHumanoid = _entity.AddComponent<HumanoidComponent>();
            humanoid.AutoMapFromMotionLibraryConvention();
            humanoid.SetAsReferencePose();
            if (!_entity.TryGetComponent<AnimatableComponent>(out _))
                _addedAnimatable = _entity.AddComponent<AnimatableComponent>();
        }

        public void Undo() {
            if (_addedHumanoid != null)
                _entity.RemoveComponent(_addedHumanoid);
            if (_addedAnimatable != null)
                _entity.RemoveComponent(_addedAnimatable);
        }
    }
}

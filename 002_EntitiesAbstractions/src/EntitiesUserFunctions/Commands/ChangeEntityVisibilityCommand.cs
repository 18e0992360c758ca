/*
 * Sets an animatable's entity visibility state. Do captures the current state each time it runs,
 * so Undo restores whatever held just before the latest Do.
 */
using Entities.Components.Animation;
using Entities.Helper.Enums;

namespace EntitiesUserFunctions.Commands {
    public class ChangeEntityVisibilityCommand : ICommand {
        private readonly AnimatableComponent _animatable;
        private readonly EntityVisibilityState _state;
        private EntityVisibilityState _previous;

        public ChangeEntityVisibilityCommand(AnimatableComponent animatable, EntityVisibilityState state) {
            _animatable = animatable;
            _state = state;
        }

        public void Do() {
            // Captured here, not in the constructor, so a redo records the state at that moment.
            _previous = _animatable.entityVisibilityState;
            _animatable.entityVisibilityState = _state;
        }

        public void Undo() => _animatable.entityVisibilityState = _previous;
    }
}

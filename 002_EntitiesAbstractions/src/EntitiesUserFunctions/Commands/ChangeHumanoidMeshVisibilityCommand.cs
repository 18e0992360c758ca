/*
 * Sets an animatable's humanoid mesh visibility state. Do records the previous state on each run,
 * so Undo returns to the state just before the most recent Do.
 */
using Entities.Components.Animation;
using Entities.Helper.Enums;

namespace EntitiesUserFunctions.Commands {
    public class ChangeHumanoidMeshVisibilityCommand : ICommand {
        private readonly AnimatableComponent _animatable;
        private readonly MeshVisibilityState _state;
        private MeshVisibilityState _previous;

        public ChangeHumanoidMeshVisibilityCommand(AnimatableComponent animatable, MeshVisibilityState state) {
            _animatable = animatable;
            _state = state;
        }

        public void Do() {
            // Read at Do time, not construction, so the command stays correct if it is queued
            // before running.
            _previous = _animatable.HumanoidMeshVisibilityState;
            _animatable.HumanoidMeshVisibilityState = _state;
        }

        public void Undo() => _animatable.HumanoidMeshVisibilityState = _previous;
    }
}

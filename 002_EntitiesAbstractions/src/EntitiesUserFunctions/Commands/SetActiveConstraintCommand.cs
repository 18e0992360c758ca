using System;
using Entities.Animation;
using Entities.Animation.Constraints;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Turns on or off the constraint of a type (a filter: treadmill, toe bend, foot locks...) on an actor clip's body layer.</summary>
    public class SetActiveConstraintCommand : ICommand {
        private readonly IActorClip _clip;
        private readonly Type _type;
        private readonly bool _active;
        private bool _previous;

        public SetActiveConstraintCommand(IActorClip clip, Type type, bool active) {
            _clip = clip;
            _type = type;
            _active = active;
        }

        public void Do() {
            _previous = GetConstraint().isConstraintActive;
            SetActive(_active);
        }

        public void Undo() => SetActive(_previous);

        /// <summary>Sets the state; the whole layer plays differently, so the change covers its range.</summary>
        private void SetActive(bool active) {
            GetConstraint().isConstraintActive = active;
            _clip.GetBodyLayer().RequestChange(_clip.GetBodyLayer().range);
        }

        private BaseConstraint GetConstraint() =>
            _clip.GetBodyLayer()?.action?.GetFirstConstraintByType(_type)
            ?? throw new InvalidOperationException($"The clip's body layer has no {_type.Name}.");
    }
}

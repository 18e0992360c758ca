using Entities.Animation.AnimatablePaths;
using Entities.Animation.Constraints;

namespace Entities.Animation.Actions {
    /// <summary>Adds to an action the animatables it refers to by key, and its constraints.</summary>
    public static class BaseActionReferences {
        /// <summary>The action's reference under the name, added (with no target yet) when it has none.</summary>
        public static AnimatableReferenceKey AddOrEditReference(this BaseAction action, string name) {
            if (action.animatables.Find(t => t.key == name) == null)
                action.animatables.Add(new AnimatableTarget(name, null));
            return new AnimatableReferenceKey(name);
        }

        public static void AddConstraint(this BaseAction action, BaseConstraint constraint) {
            if (!action.constraints.Contains(constraint))
                action.constraints.Add(constraint);
        }
    }
}

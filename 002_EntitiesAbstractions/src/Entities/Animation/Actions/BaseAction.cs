using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.Constraints;
using Entities.Components.Animation;

namespace Entities.Animation.Actions {
    /// <summary>What a layer plays: recorded curves or live input, with the constraints applied to it.</summary>
    public abstract class BaseAction {
        public Guid guid { get; } = Guid.NewGuid();
        public string name { get; set; }
        public List<BaseConstraint> constraints { get; } = new List<BaseConstraint>();
        /// <summary>Recorded device values (a glove's coil position, EMF residual) by "target key|animatable path".</summary>
        public BaseCurveSet baseFCurves { get; } = new BaseCurveSet();
        /// <summary>The animatables the action's curves are played on, each under the key its curves name it by.</summary>
        public List<AnimatableTarget> animatables { get; } = new List<AnimatableTarget>();

        public void SetAnimatableTarget(string key, AnimatableComponent animatable) {
            animatables.RemoveAll(t => t.key == key);
            animatables.Add(new AnimatableTarget(key, animatable));
        }

        public BaseConstraint GetFirstConstraintByType(Type type) => constraints.FirstOrDefault(type.IsInstanceOfType);

        public BaseConstraint FindConstraint(Predicate<BaseConstraint> match) => constraints.Find(match);

        public T GetFirstConstraintByType<T>() where T : BaseConstraint => constraints.OfType<T>().FirstOrDefault();
    }
}

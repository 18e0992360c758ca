using Entities.Animation.AnimXCurves;
using System;
using System.Collections.Generic;
using Entities.Animation.AnimatablePaths;
using System.Linq;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Animation.Actions;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.Layers {
    /// <summary>One track of a clip: an action played over a range of the clip's time.</summary>
    public class BaseLayer {
        public Guid guid { get; } = Guid.NewGuid();
        public BaseAction action { get; set; }
        public TimeRangeLong range { get; set; }
        public string FriendlyName { get; set; }
        /// <summary>The devices a recorded layer was recorded from (live layers take theirs from the device).</summary>
        public ActorClip.LayerRole role { get; set; }

        /// <summary>The key of the target the layer's curves animate (the clip's actor or character).</summary>
        public const string MAIN_TARGET = "*MainTarget*";
        /// <summary>Named curves the timeline shows at hand (the foot locks, "Left Foot" and "Right Foot").</summary>
        public List<CurveReference> curveShortcuts { get; } = new List<CurveReference>();

        /// <summary>The animatable the layer's action knows under a key; null when it has none.</summary>
        public AnimatableTarget GetAnimatableTarget(string key) => action?.animatables.Find(t => t.key == key);

        /// <summary>A component of the main target's hierarchy (e.g. the actor's NewtonComponent).</summary>
        public bool TryGetMainTargetEntityComponent<T>(out T component) where T : EntityComponent =>
            (component = GetAnimatableTarget(MAIN_TARGET)?.target.component?.entity?.GetComponentInChildren<T>()) != null;

        /// <summary>The constraints of type T on the layer's action.</summary>
        public T[] GetConstraints<T>() where T : BaseConstraint => action?.constraints.OfType<T>().ToArray() ?? Array.Empty<T>();

        /// <summary>Raised with the range of clip time that a change to this layer touches.</summary>
        public event EventHandler<TimeRangeLong> onChangeRequested;

        public BaseLayer(BaseAction action, TimeRangeLong range, string friendlyName = null) {
            this.action = action;
            this.range = range ?? new TimeRangeLong();
            FriendlyName = friendlyName ?? action?.name;
        }

        public void RequestChange(TimeRangeLong changedRange) => onChangeRequested?.Invoke(this, changedRange);

        /// <summary>The action's own time at a clip time.</summary>
        public virtual TimeLong ToActionTime(TimeLong clipTime) => clipTime - range.start;

        /// <summary>Poses the world as this layer's action says at a clip time inside the layer's range.</summary>
        public void Evaluate(TimeLong clipTime, IWorldOfEntities world) {
            if (!range.Contains(clipTime) || !(action is TimeAction timeAction)) return;
            var actionTime = ToActionTime(clipTime);
            timeAction.Evaluate(actionTime, world);
            foreach (var constraint in timeAction.constraints) {
                if (!constraint.isConstraintActive) continue;
                if (constraint is Constraints.FootKinematicConstraint footLock) footLock.Apply(timeAction, actionTime, world);
                else if (constraint is Constraints.TreadmillConstraint treadmill) treadmill.Apply(timeAction, world);
                else if (constraint is Constraints.ToeBendConstraint toeBend) toeBend.Apply(world);
                else if (constraint is Constraints.HumanoidRetargetingConstraint retargeting) retargeting.Apply(timeAction);
            }
        }
    }
}

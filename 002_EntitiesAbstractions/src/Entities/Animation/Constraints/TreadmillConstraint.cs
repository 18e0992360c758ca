using System;
using System.Numerics;
using Entities.Animation.Actions;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.Constraints {
    /// <summary>Motion recorded on a treadmill: the actor's root keeps the ground position it has at the action's start,
    /// only its height follows the motion.</summary>
    public class TreadmillConstraint : BaseConstraint {
        public Guid rootGuid { get; }

        public TreadmillConstraint(Guid rootGuid) {
            this.rootGuid = rootGuid;
        }

        public void Apply(TimeAction action, IWorldOfEntities world) {
            var root = world.FindEntity(rootGuid);
            if (root == null) return;
            var start = action.GetKeyRange().start;
            var current = root.transform.localPosition;
            root.transform.localPosition = new Vector3(StartValue(action, "localPosition.x", start, current.X), current.Y,
                StartValue(action, "localPosition.z", start, current.Z));
        }

        private float StartValue(TimeAction action, string channel, TimeLong start, float current) =>
            action.fCurves.TryGetCurve(TimeAction.CurvePath(rootGuid, channel), out var curve) && curve.keyCount > 0 ? curve.Evaluate(start) : current;
    }
}

using System;
using System.Numerics;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.Constraints {
    /// <summary>Automatic foot locking: a foot counts as planted while it is within heightThreshold of the floor and
    /// moves slower than speedThreshold. Detected locks go into curves that a <see cref="FootKinematicConstraint"/> applies.</summary>
    public class LocomotionConstraint : BaseConstraint {
        public float heightThreshold { get; set; } = 0.08f;
        public float speedThreshold { get; set; } = 0.2f;

        /// <summary>Samples the action over range at frameRate and keys each foot's lock curve where its state changes.</summary>
        public void DetectFootLocks(TimeAction action, IWorldOfEntities world, TimeRangeLong range, double frameRate, FootKinematicConstraint footLocks) {
            var feet = new[] { world.FindEntity(footLocks.leftFootGuid), world.FindEntity(footLocks.rightFootGuid) };
            var curves = new[] { footLocks.leftFootLock, footLocks.rightFootLock };
            var previous = new Vector3?[2];
            var locked = new bool?[2];
            var step = 1.0 / frameRate;
            for (var seconds = range.start.GetSecondsDouble(); seconds <= range.end.GetSecondsDouble() + 1e-9; seconds += step) {
                var time = new TimeLong(seconds);
                action.Evaluate(time, world);
                for (var i = 0; i < 2; i++) {
                    if (feet[i] == null) continue;
                    var position = feet[i].transform.position;
                    var isLocked = IsPlanted(previous[i] ?? position, position, (float)step);
                    if (locked[i] != isLocked) curves[i].AddKey(time, isLocked ? 1f : 0f);
                    locked[i] = isLocked;
                    previous[i] = position;
                }
            }
        }

        protected virtual bool IsPlanted(Vector3 previous, Vector3 current, float deltaTime) =>
            current.Y <= heightThreshold && Vector3.Distance(previous, current) / deltaTime <= speedThreshold;
    }
}

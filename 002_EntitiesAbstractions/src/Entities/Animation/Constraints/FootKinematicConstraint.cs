using Entities.Animation.AnimXCurves;
using System;
using Entities.Animation.Actions;
using Entities.Components.Locomotion;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.Constraints {
    /// <summary>Foot locks: while a foot's lock curve is 1, the actor's root is shifted so that the foot stays where it
    /// was when the lock began. The timeline edits the lock curves as segments.</summary>
    public class FootKinematicConstraint : BaseConstraint {
        public Guid rootGuid { get; }
        public Guid leftFootGuid { get; }
        public Guid rightFootGuid { get; }
        public FloatCurve leftFootLock { get; } = new FloatCurve("leftFootLock", CurveKeyType.Constant);
        public FloatCurve rightFootLock { get; } = new FloatCurve("rightFootLock", CurveKeyType.Constant);

        public FootKinematicConstraint(Guid rootGuid, Guid leftFootGuid, Guid rightFootGuid) {
            this.rootGuid = rootGuid;
            this.leftFootGuid = leftFootGuid;
            this.rightFootGuid = rightFootGuid;
        }

        /// <summary>Pins the first locked foot (left before right) after the action has posed the world at time.</summary>
        public void Apply(TimeAction action, TimeLong time, IWorldOfEntities world) {
            SetAnalyzerLock(world, leftFootGuid, leftFootLock, time);
            SetAnalyzerLock(world, rightFootGuid, rightFootLock, time);
            if (TryGetLockStart(leftFootLock, time, out var start)) Pin(action, leftFootGuid, start, time, world);
            else if (TryGetLockStart(rightFootLock, time, out start)) Pin(action, rightFootGuid, start, time, world);
        }

        /// <summary>Tells the foot's gait analyzer (if it has one) whether the foot is locked at time.</summary>
        private static void SetAnalyzerLock(IWorldOfEntities world, Guid footGuid, FloatCurve curve, TimeLong time) {
            if (world.FindEntity(footGuid)?.GetComponent<BipedGaitFootAnalyzerComponent>() is { } analyzer)
                analyzer.isLocked = curve.keyCount > 0 && curve.Evaluate(time) >= 0.5f;
        }

        private void Pin(TimeAction action, Guid footGuid, TimeLong lockStart, TimeLong time, IWorldOfEntities world) {
            var foot = world.FindEntity(footGuid);
            var root = world.FindEntity(rootGuid);
            if (foot == null || root == null || lockStart == time) return;
            action.Evaluate(lockStart, world);
            var pinned = foot.transform.position;
            action.Evaluate(time, world);
            var offset = pinned - foot.transform.position;
            var parent = root.transform.parent;
            if (parent != null) offset = System.Numerics.Vector3.Transform(offset, System.Numerics.Quaternion.Inverse(parent.rotation));
            root.transform.localPosition += offset;
        }

        /// <summary>When the curve is locked (1) at time, the time of the key that began the lock.</summary>
        private static bool TryGetLockStart(FloatCurve curve, TimeLong time, out TimeLong start) {
            start = time;
            if (curve.keyCount == 0 || curve.Evaluate(time) < 0.5f) return false;
            var key = new KeyInfo();
            for (var i = curve.keyCount - 1; i >= 0; i--) {
                curve.GetKeyInfo(i, ref key);
                if (key.time > time) continue;
                if (key.value < 0.5f) break;
                start = key.time;
            }
            return true;
        }
    }
}

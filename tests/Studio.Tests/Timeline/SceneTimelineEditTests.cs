/*
 * Runs the foot lock upgrade and revert on a scene built directly over a world, with no Unity
 * objects. It checks the constraints and foot lock keys left on the layer and the undo entry.
 * ActorTake builds a hips-and-foot actor and a layer whose action has one key, a legacy locomotion
 * constraint and a foot kinematic constraint. It also builds a scene over that world.
 */
using System;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Persistence;
using EntityTypes;
using GarmeDor.models;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Timeline
{
    /// <summary>The timeline's edits as the scene runs them: each an entry of the scene history, undone from there.</summary>
    public class SceneTimelineEditTests
    {
        private static (StudioScene scene, TimeActionInstanceLayer layer, LocomotionLegacyConstraint legacy) ActorTake()
        {
            var world = new World();
            var hips = new Entity("Hips");
            var foot = new Entity("Foot");
            foot.SetParent(hips);
            // The foot sits 0.05 above the hips, below the legacy constraint's 0.1 height
            // threshold.
            foot.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            world.Add(hips);
            var action = new TimeAction();
            action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.x")).AddKey(new TimeLong(1.0), 0f);
            var legacy = new LocomotionLegacyConstraint { heightThreshold = 0.1f };
            action.constraints.Add(legacy);
            action.constraints.Add(new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty));
            var layer = new TimeActionInstanceLayer(action, TimeLong.zero);
            // The layer starts at zero in a clip on the hips.
            new ActorClip("Take", hips.guid).AddLayer(layer);
            return (new StudioScene(Log.Logger, null, new RmpScene { name = "Scene" }, world, null), layer, legacy);
        }

        [Fact]
        public void Upgrading_legacy_foot_locks_swaps_in_the_current_solver_and_undo_brings_the_legacy_one_back()
        {
            var (scene, layer, legacy) = ActorTake();

            // Replaces the legacy constraint with a current LocomotionConstraint that keeps the
            // same threshold, and fills the foot lock curves.
            scene.UpgradeLocomotionFootLocks(layer);
            var upgraded = layer.action.GetFirstConstraintByType<LocomotionConstraint>();
            Assert.IsNotType<LocomotionLegacyConstraint>(upgraded);
            Assert.Equal(0.1f, upgraded.heightThreshold);
            Assert.True(layer.IsFootKinematicConstraintAvailable(out var locks) && locks.leftFootLock.keyCount > 0);

            // The upgrade is a single ValueChange entry, and undoing it puts back the same legacy
            // instance.
            Assert.Equal("ValueChange", scene.SceneCommands.Last().CommandName);
            scene.Undo();
            Assert.Same(legacy, layer.action.GetFirstConstraintByType<LocomotionConstraint>());
        }

        [Fact]
        public void Reverting_foot_locks_of_a_layer_without_foot_lock_detection_is_refused()
        {
            var (scene, layer, legacy) = ActorTake();
            // Without the legacy constraint, the action keeps only the foot kinematic constraint.
            layer.action.constraints.Remove(legacy);

            Assert.Throws<InvalidOperationException>(() => scene.RevertLocomotionFootLocks(layer));
        }
    }
}

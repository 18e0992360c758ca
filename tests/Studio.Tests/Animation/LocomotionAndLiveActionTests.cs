/*
 * Covers foot-lock post-processing with snap space off and on, the left foot analyzer showing
 * played locks through an AnimatableComponent path, and the live actions a World makes for
 * devices. Each test builds a small World by hand. The last test follows an actor, a glove and a
 * coil from being added, through pairing, to the actor's removal.
 */
using System;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Entities.Events.WorldEvents;
using EntityTypes;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.Animation
{
    public class LocomotionAndLiveActionTests
    {
        [Fact]
        public void With_elevation_tracking_a_foot_still_on_a_step_is_locked_and_post_processing_finds_it()
        {
            var world = new World();
            var hips = new Entity("Hips");
            var foot = new Entity("Foot");
            foot.SetParent(hips);
            // The foot sits 0.41 above the hips, and the only hips key is x = 0 at 1 s, so the
            // actor stands still.
            foot.transform.localPosition = new Vector3(0f, 0.41f, 0f);
            world.Add(hips);
            var action = new TimeAction();
            action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.x")).AddKey(new TimeLong(1.0), 0f);
            var locks = new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty);
            action.constraints.Add(new LocomotionConstraint());
            action.constraints.Add(locks);
            var clip = new ActorClip("Take", hips.guid);
            var layer = new TimeActionInstanceLayer(action, TimeLong.zero);
            clip.AddLayer(layer);
            var post = new PostProcessAnimatorController("post", world) { frameRate = 10 };

            // Post-processing at 10 frames per second with snap space off writes a first lock key
            // of 0, and the clip reports snap space as off.
            post.ChangeRequest(layer, null, false);
            Assert.Equal(0f, locks.leftFootLock.GetKeyValue(0));
            Assert.True(clip.TryGetIsSnapSpaceActive(out var active) && !active);

            // Turning snap space on in the action's LocomotionConstraint and restarting the layers
            // rewrites the lock curve as a single key of 1.
            action.GetFirstConstraintByType<LocomotionConstraint>().isSnapSpaceActive = true;
            post.RestartAllLayers();
            Assert.Equal((1, 1f), (locks.leftFootLock.keyCount, locks.leftFootLock.GetKeyValue(0)));
        }

        [Fact]
        public void The_foot_analyzers_show_the_played_locks_through_the_layer_foot_shortcuts()
        {
            var world = new World();
            var actor = new Entity("Actor");
            var newton = actor.AddComponent<NewtonComponent>();
            var animatable = actor.AddComponent<AnimatableComponent>();
            var foot = new Entity("LeftFoot");
            foot.SetParent(actor);
            actor.AddComponent<HumanoidComponent>().SetBoneEntity(HumanBodyBone.LeftFoot, foot);
            world.Add(actor);
            var analyzer = newton.locomotionComponent.footGaitAnalyzerComponent.LeftFootAnalyzer;

            var action = new TimeAction();
            var locks = new FootKinematicConstraint(actor.guid, foot.guid, Guid.Empty);
            locks.leftFootLock.AddKey(TimeLong.zero, 0f);
            locks.leftFootLock.AddKey(new TimeLong(0.5), 1f);
            action.constraints.Add(locks);
            var layer = new BaseTimeActionLayer(action, TimeLong.zero, new TimeRangeLong(TimeLong.zero, new TimeLong(1.0)));
            // With the action's main target set to the actor's animatable, the layer resolves the
            // analyzer's isLocked path to a property that evaluation writes.
            action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, animatable);
            var resolved = layer.GetAnimatableTarget(BaseLayer.MAIN_TARGET).target.component
                .ResolvePath(animatable.GetPathForPropertyInComponent(analyzer, "isLocked").ToString());

            // The lock key is 0 at 0 s and 1 at 0.5 s, so the property reads false at 0.25 s and
            // true at 0.75 s.
            layer.Evaluate(new TimeLong(0.25), world);
            Assert.False((bool)resolved.targetProperty.GetValue());
            layer.Evaluate(new TimeLong(0.75), world);
            Assert.True((bool)resolved.targetProperty.GetValue());
        }

        [Fact]
        public void Devices_entering_the_world_get_live_actions_and_a_glove_reports_its_coil_going_live()
        {
            var world = new World();
            var actor = new Entity("Actor");
            var animatable = actor.AddComponent<AnimatableComponent>();
            var newton = actor.AddComponent<NewtonComponent>();
            var glove = new Entity("Glove").AddComponent<SmartglovesComponent>();
            glove.entity.SetParent(actor);
            var coil = new Entity("Coil").AddComponent<CoilProComponent>();
            Entity coilRoot = null;
            // Adding the coil's entity raises OnLiveActorClipAddCoil with that entity, and the
            // world's coil live action takes the coil as its input.
            world.OnLiveActorClipAddCoil += (s, e) => coilRoot = e.CoilRootEntity;
            world.Add(actor);
            world.Add(coil.entity);
            Assert.Same(coil.entity, coilRoot);
            var gloveAction = world.FindLiveActionFor<SmartgloveLiveAction>(animatable);
            Assert.Same(coil, world.GetCoilProLiveAction().GetLiveInputComponent<CoilProComponent>());

            bool? available = null;
            // Assigning the coil to the glove reports no change while the coil is not live;
            // setting IsLive then reports the coil as available.
            gloveAction.OnCoilProAvailableStateChanged += (s, e) => available = e.IsCoilProAvailable;
            glove.AssignCoilPro(coil);
            Assert.Null(available);
            coil.IsLive = true;
            Assert.True(available);
            PairStatusEventArgs paired = null;
            world.onPairStatusUpdated += (s, e) => paired = e;
            // Pairing the glove with the actor raises onPairStatusUpdated with the glove's live
            // action and a live clip of one layer. The actor then becomes the only recordable clip
            // entity.
            newton.Pair(glove);
            Assert.Same(gloveAction, newton.GetPairedSmartgloveLeft().liveAction);
            Assert.True(paired.WasPaired && paired.LiveAction == gloveAction && paired.LiveClip.GetLayers().Count == 1);
            Assert.Equal(new[] { actor }, world.GetRecordableClips().GetClipEntities());

            // Removing the actor leaves a single scene live action, while the coil entity stays in
            // the world.
            world.Remove(actor);
            Assert.Single(world.animation.sceneLiveActions);
        }
    }
}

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
using Entities.Persistence;
using EntityTypes;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.Animation
{
    public class LocomotionAndLiveActionTests
    {
        private static (World world, Entity hips, Entity foot, TimeAction action, FootKinematicConstraint locks) StandingOnAStep()
        {
            var world = new World();
            var hips = new Entity("Hips");
            var foot = new Entity("Foot");
            foot.SetParent(hips);
            foot.transform.localPosition = new Vector3(0f, 0.41f, 0f);
            world.Add(hips);
            var action = new TimeAction();
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(1.0), 0f);
            var locks = new FootKinematicConstraint(hips.guid, foot.guid, Guid.Empty);
            action.constraints.Add(new LocomotionConstraint());
            action.constraints.Add(locks);
            return (world, hips, foot, action, locks);
        }

        [Fact]
        public void With_elevation_tracking_a_foot_still_on_a_step_is_locked_and_post_processing_finds_it()
        {
            var (world, hips, _, action, locks) = StandingOnAStep();
            var clip = new ActorClip("Take", hips.guid);
            var layer = new TimeActionInstanceLayer(action, TimeLong.zero);
            clip.AddLayer(layer);
            var post = new PostProcessAnimatorController("post", world) { frameRate = 10 };

            post.ChangeRequest(layer, null, false);
            Assert.Equal(0f, locks.leftFootLock.GetKeyValue(0));
            Assert.True(clip.TryGetIsSnapSpaceActive(out var active) && !active);

            action.GetFirstConstraintByType<LocomotionConstraint>().isSnapSpaceActive = true;
            post.RestartAllLayers();
            Assert.Equal((1, 1f), (locks.leftFootLock.keyCount, locks.leftFootLock.GetKeyValue(0)));
            Assert.True(clip.TryGetSnapSpaceValue(out var step) && step == 0.2f);
            Assert.False(new ActorClip("Live", hips.guid).TryGetIsSnapSpaceActive(out _));
        }

        [Fact]
        public void The_foot_analyzers_show_the_played_locks_through_the_layer_foot_shortcuts()
        {
            var world = new World();
            var actor = new Entity("Actor");
            var newton = actor.AddComponent<NewtonComponent>();
            var animatable = actor.AddComponent<AnimatableComponent>();
            var humanoid = actor.AddComponent<HumanoidComponent>();
            var foot = new Entity("LeftFoot");
            new Entity("Toe").SetParent(foot);
            foot.GetChild(0).transform.localPosition = new Vector3(0f, -0.1f, 0.2f);
            foot.SetParent(actor);
            humanoid.SetBoneEntity(HumanBodyBone.LeftFoot, foot);
            world.Add(actor);
            var analyzer = newton.locomotionComponent.footGaitAnalyzerComponent.LeftFootAnalyzer;
            Assert.Same(analyzer, newton.footGaitAnalyzerComponent.LeftFootAnalyzer);
            Assert.Null(newton.footGaitAnalyzerComponent.RightFootAnalyzer);
            Assert.Equal(new Vector3(0f, -0.1f, 0.2f), analyzer.LowestWorldPoint());
            Assert.Equal(new Vector3(0f, -0.05f, 0.1f), analyzer.FootCenterWorldPoint());

            var action = new TimeAction();
            action.fCurves.GetOrAdd(TimeAction.CurvePath(actor.guid, "localPosition.x")).AddKey(TimeLong.zero, 0f);
            var locks = new FootKinematicConstraint(actor.guid, foot.guid, Guid.Empty);
            locks.leftFootLock.AddKey(TimeLong.zero, 0f);
            locks.leftFootLock.AddKey(new TimeLong(0.5), 1f);
            action.constraints.Add(locks);
            var layer = new BaseTimeActionLayer(action, TimeLong.zero, new Entities.Helper.TimeRangeLong(TimeLong.zero, new TimeLong(1.0)));
            var path = animatable.GetPathForPropertyInComponent(analyzer, "isLocked").ToString();
            layer.SetAnimatableTarget(BaseLayer.MAIN_TARGET, animatable);
            var resolved = layer.GetAnimatableTarget(BaseLayer.MAIN_TARGET).target.component.ResolvePath(path);

            layer.Evaluate(new TimeLong(0.25), world);
            Assert.False((bool)resolved.targetProperty.GetValue());
            layer.Evaluate(new TimeLong(0.75), world);
            Assert.True((bool)resolved.targetProperty.GetValue());
            Assert.Equal(0f, animatable.ResolvePath(foot.guid + "/localPosition.x").targetProperty.GetValue());
            Assert.Throws<ArgumentException>(() => animatable.ResolvePath(Guid.NewGuid() + "/localPosition.x"));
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
            world.OnLiveActorClipAddCoil += (s, e) => coilRoot = e.CoilRootEntity;
            world.Add(actor);
            world.Add(coil.entity);
            Assert.Same(coil.entity, coilRoot);
            var gloveAction = world.FindLiveActionFor<SmartgloveLiveAction>(animatable);
            Assert.Same(coil, world.GetCoilProLiveAction().GetLiveInputComponent<CoilProComponent>());

            bool? available = null;
            gloveAction.OnCoilProAvailableStateChanged += (s, e) => available = e.IsCoilProAvailable;
            glove.AssignCoilPro(coil);
            Assert.Null(available);
            coil.IsLive = true;
            Assert.True(available);
            newton.Pair(glove);
            Assert.Same(gloveAction, newton.GetPairedSmartgloveLeft().liveAction);
            Assert.Equal(new[] { actor }, world.GetRecordableClips().GetClipEntities());
            Assert.True(Entities.Helper.CoilProHelper.TryGetCoilProComponent(gloveAction, out var found) && found == coil);

            world.Remove(actor);
            Assert.Single(world.animation.sceneLiveActions);
        }
    }
}

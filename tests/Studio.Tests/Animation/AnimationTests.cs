/*
 * Runs the animation core end to end: a WorldAnimatorController moving through a world's active
 * clip, FloatCurve interpolation and key moves, BooleanCurveSegmentManager edits on a foot-lock
 * curve, and a recording of live suit input played back. Each test builds its own World or curve,
 * so the tests share no state. Times are built from seconds with the S helper.
 */
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Entities.Pipeline;
using EntityTypes;
using EntityTypes.Animation;
using Xunit;

namespace Studio.Tests.Animation
{
    public class AnimationTests
    {
        /// <summary>
        /// Builds a TimeLong from seconds; the assertions compare TimeLong values made the same
        /// way.
        /// </summary>
        private static TimeLong S(double seconds) => new TimeLong(seconds);

        [Fact]
        public void A_clip_evaluated_between_keys_poses_its_entity_at_the_layer_offset()
        {
            var world = new World();
            var box = new Entity("Box");
            world.Add(box);
            var action = new TimeAction();
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(box.guid, "localPosition.x"));
            x.AddKey(S(0), 0f);
            x.AddKey(S(1), 2f);
            var clip = new ActorClip("c", box.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, S(1)));
            world.SetActiveClip(new ClipGroup("take", new[] { clip }));
            var animator = new WorldAnimatorController(world, false);
            TimeLong? reported = null;
            animator.onTimeUpdated += (_, e) => reported = e.time;

            // The layer starts at 1 s, so world time 1.5 s reads the curve at 0.5 s, halfway from
            // 0 to 2, giving x = 1. A normalized time of 0.5 puts 1.5 s halfway through a span
            // from 1 s to 2 s.
            animator.GoTo(S(1.5));

            Assert.Equal(1f, box.transform.localPosition.X, 4);
            Assert.Equal(S(1.5), reported);
            Assert.Equal(0.5f, animator.normalizedTime, 4);
            // Going past the end clamps to 2 s, which is the layer offset of 1 s plus its 1 s of
            // keys, and the pose holds the last key's value of 2.
            animator.GoTo(S(5));
            Assert.Equal(S(2), animator.currentTime);
            Assert.Equal(2f, box.transform.localPosition.X, 4);
        }

        [Fact]
        public void Curves_interpolate_by_key_type_and_tangents()
        {
            var curve = new FloatCurve("p", CurveKeyType.Constant);
            curve.AddKey(S(0), 0f);
            curve.AddKey(S(2), 4f);
            // Constant keys hold the earlier value up to the next key, so 1.9 s still gives 0.
            Assert.Equal(0f, curve.Evaluate(S(1.9)));
            curve.keyType = CurveKeyType.Bezier;
            var key = new KeyInfo();
            curve.GetKeyInfo(0, ref key);
            key.tanOut = new KeyTangent(0.5f, 0f);
            curve.SetKeyInfo(key);
            curve.GetKeyInfo(1, ref key);
            key.tanIn = new KeyTangent(-0.5f, 0f);
            curve.SetKeyInfo(key);
            // With mirrored tangents set on both keys, the Bezier curve must give the midpoint
            // value 2 at 1 s and ease in, staying below the straight-line value of 1 at 0.5 s.
            Assert.Equal(2f, curve.Evaluate(S(1)), 3);
            Assert.True(curve.Evaluate(S(0.5)) < 1f);
            // Moving key 0 to 3 s carries it past the key at 2 s. That key becomes the first
            // (startTime 2), and 2.9 s is nearest index 1, the moved key.
            curve.MoveKey(0, S(3));
            Assert.Equal(S(2), curve.startTime);
            Assert.Equal(1, curve.GetNearestIndex(S(2.9)));
        }

        [Fact]
        public void Foot_lock_segments_are_added_split_resized_and_removed()
        {
            var curve = new FloatCurve("left", CurveKeyType.Constant);
            var layer = new BaseLayer(null, new TimeRangeLong(S(0), S(10)));
            var manager = new BooleanCurveSegmentManager(curve, layer);
            // Applies each returned operation to the curve and fails the test if one does not
            // apply.
            void Apply(System.Collections.Generic.List<EditCurveOperation> ops) => ops.ForEach(o => Assert.True(o.Apply(curve)));

            // A new segment at 1 s spans 0.5 s, ending at 1.5 s. A second add at 1.2 s, inside it,
            // is refused.
            Assert.True(manager.AddSegment(out var ops, S(1)));
            Apply(ops);
            var segment = Assert.Single(manager.GenerateSegments());
            Assert.Equal((S(1), S(1.5)), (segment.segmentRange.start, segment.segmentRange.end));
            Assert.False(manager.AddSegment(out _, S(1.2)));

            // Splitting at 1.25 s leaves a gap: the halves run from 1 s to 1.2 s and from 1.3 s to
            // 1.5 s.
            Assert.True(manager.SplitSegment(out ops, S(1.25)));
            Apply(ops);
            var halves = manager.GenerateSegments();
            Assert.Equal(new[] { S(1), S(1.3) }, halves.Select(s => s.segmentRange.start));
            Assert.Equal(S(1.2), halves[0].segmentRange.end);

            // Both drags overshoot. The left edge stops at the layer start of 0, and the right
            // edge stops one tick before the next segment begins at 1.3 s.
            manager.MoveSegment(out ops, halves[0], S(-5), ResizeHandlerSide.LEFT);
            Apply(ops);
            manager.MoveSegment(out ops, manager.GenerateSegments()[0], S(1), ResizeHandlerSide.Right);
            Apply(ops);
            var moved = manager.GenerateSegments();
            Assert.Equal((S(0), S(1.3) - new TimeLong(1L)), (moved[0].segmentRange.start, moved[0].segmentRange.end));

            // Once the second segment is removed, filling at 5 s leaves a single segment, and the
            // curve reads 1 at 9 s.
            Apply(manager.RemoveSegment(moved[1]));
            Assert.True(manager.FillSegment(out ops, S(5)));
            Apply(ops);
            Assert.Equal(1f, curve.Evaluate(S(9)));
            Assert.Single(manager.GenerateSegments());
        }

        [Fact]
        public void Live_input_recorded_into_a_new_clip_plays_back()
        {
            var world = EntityFactory.LoadNewtonWorld(true);
            var actor = world.GetComponents<NewtonComponent>()[0];
            var suit = new Entity("Suit");
            world.Add(suit);
            // Pairing the suit's BodyCaptureComponent with the actor makes the actor's root the
            // one entity recorded, as the onRecordingStarted check asserts.
            actor.Pair(suit.AddComponent<BodyCaptureComponent>());
            var hips = actor.humanoidComponent.GetBoneEntity(HumanBodyBone.Hips);
            var animator = new WorldAnimatorController(world, false);
            object started = null;
            world.onRecordingStarted += (_, e) => started = e.EntitiesBeingRecorded.Single();

            Assert.True(animator.Record(TimeLong.zero, "Take", null).Result);
            // Hips x is 0 at the first 0.5 s update and 2 at the second, at 1 s. The recording
            // stops at 1 s.
            hips.transform.localPosition = new Vector3(0, 1, 0);
            animator.Update(0.5f);
            hips.transform.localPosition = new Vector3(2, 1, 0);
            animator.Update(0.5f);
            var take = animator.StopRecording(S(1), null, false, true).Result;

            Assert.Same(actor.entity.root, started);
            Assert.Same(take, world.activeClip);
            Assert.True(take.IsEntityWithGuidInClip(actor.entity.root.guid, out var clip));
            Assert.Equal((false, true, false, false), ((ActorClip)clip).HasLayers());
            Assert.True(((ActorClip)clip).TryGetFootKinematicConstraint(out _));
            animator.Play();
            // Playing to 0.75 s lands halfway between the samples at 0.5 s and 1 s, giving x = 1.
            // A further second runs past the 1 s end, which stops playback there.
            animator.Update(0.75f);
            Assert.Equal(new Vector3(1, 1, 0), hips.transform.localPosition);
            animator.Update(1f);
            Assert.False(animator.isPlaying);
            Assert.Equal(S(1), animator.currentTime);
        }
    }
}

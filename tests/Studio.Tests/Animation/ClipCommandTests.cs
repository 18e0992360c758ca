/*
 * Checks undoable clip commands: adding and moving animation keys on a FloatCurve, trimming a
 * layer and changing a clip's play range through an EntitiesCommandManager, and switching a
 * treadmill constraint on and off. Each test does a command, checks its effect, then undoes it and
 * checks that the earlier state comes back.
 */
using System;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntityTypes;
using Xunit;

namespace Studio.Tests.Animation
{
    public class ClipCommandTests
    {
        private static TimeLong T(double seconds) => new TimeLong(seconds);

        [Fact]
        public void Keys_added_over_a_key_and_dragged_together_come_back_on_undo()
        {
            var curve = new FloatCurve("c");
            curve.AddKey(T(0), 1f);
            curve.AddKey(T(1), 2f);
            // Adding at 1 s, where a key already is, overwrites that key's value with 5 instead of
            // adding a third key. Undo brings back 2.
            var add = new AddAnimationKeyCommand(null, curve, T(1), 5f);
            add.Do();
            Assert.Equal(5f, curve.GetKeyValue(1));
            add.Undo();
            Assert.Equal((2, 2f), (curve.keyCount, curve.GetKeyValue(1)));

            KeyInfo k0 = default, k1 = default;
            curve.GetKeyInfo(0, ref k0);
            curve.GetKeyInfo(1, ref k1);
            var move = new MoveMultipleAnimationKeysCommand(null, curve, new[] { k0, k1 });
            // Both keys move by 2 s and up by 1: (0 s, 1) and (1 s, 2) become (2 s, 2) and (3 s,
            // 3).
            move.Move(T(2), 1f);
            Assert.Equal((T(2), 2f, T(3), 3f), (curve.GetKeyTime(0), curve.GetKeyValue(0), curve.GetKeyTime(1), curve.GetKeyValue(1)));
            move.Undo();
            Assert.Equal((2, T(0), 1f, T(1)), (curve.keyCount, curve.GetKeyTime(0), curve.GetKeyValue(0), curve.GetKeyTime(1)));
        }

        [Fact]
        public void A_trim_stays_within_the_recorded_motion_and_play_range_edits_undo()
        {
            var action = new TimeAction();
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(Guid.NewGuid(), "localPosition.x"));
            x.AddKey(T(0), 0f);
            x.AddKey(T(2), 0f);
            // The layer starts at 1 s and its keys cover 2 s, so it spans 1 s to 3 s.
            var layer = new TimeActionInstanceLayer(action, T(1));
            var clip = new ActorClip("Take", Guid.NewGuid());
            clip.AddLayer(layer);
            var commands = new EntitiesCommandManager(true);

            // The trim asks for 0 s to 2 s, but the start cannot go before the recorded motion
            // begins at 1 s, so the layer becomes 1 s to 2 s.
            commands.Do(new TrimLayerCommand(null, clip, layer, new TimeRangeLong(T(0), T(2))));
            Assert.Equal((T(1), T(2)), (layer.range.start, layer.range.end));
            commands.Do(new PlayRangeChangeCommand(null, clip, new TimeRangeLong(T(1.5), T(2))));
            Assert.Equal(T(1.5), clip.GetPlayRange().start);
            // Undoing in reverse order first restores the play range start of 1 s, then the
            // layer's full span of 1 s to 3 s.
            commands.Undo();
            commands.Undo();
            Assert.Equal((T(1), T(3), T(1)), (layer.range.start, layer.range.end, clip.GetPlayRange().start));
        }

        [Fact]
        public void The_treadmill_filter_keeps_the_actor_in_place_while_on_and_is_undone()
        {
            var world = new World();
            var hips = new Entity("Hips");
            world.Add(hips);
            var action = new TimeAction();
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.x"));
            x.AddKey(T(0), 0f);
            x.AddKey(T(1), 3f);
            action.fCurves.GetOrAdd(TimeAction.CurvePath(hips.guid, "localPosition.y")).AddKey(T(0), 1f);
            // The treadmill constraint starts off; without it, hips x reaches 3 at 1 s.
            action.constraints.Add(new TreadmillConstraint(hips.guid) { isConstraintActive = false });
            var clip = new ActorClip("Take", hips.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero) { role = ActorClip.LayerRole.Suit });

            var command = new SetActiveConstraintCommand(clip, typeof(TreadmillConstraint), true);
            // With the treadmill on, hips x stays at 0 at 1 s while y keeps its keyed 1. Undo
            // turns the treadmill off again.
            command.Do();
            clip.Evaluate(T(1), world);
            Assert.Equal(new Vector3(0f, 1f, 0f), hips.transform.localPosition);
            command.Undo();
            clip.Evaluate(T(1), world);
            Assert.Equal(3f, hips.transform.localPosition.X);
        }
    }
}

/*
 * Checks, without any scene, that splitting a foot-lock span of a boolean curve yields operations
 * that a single command applies and a single undo takes back whole.
 */
using Entities.Animation.AnimXCurves;
using Entities.Helper;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntityTypes;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class FootLockEditTests
    {
        [Fact]
        public void A_split_foot_lock_is_one_undoable_step_that_gives_back_the_whole_segment()
        {
            // Value 1 at 0 s and 0 at 2 s make one segment from 0 to 2 s, which the final assert
            // expects to get back after the undo.
            var curve = new FloatCurve("leftFootLock");
            curve.AddKey(new TimeLong(0.0), 1f);
            curve.AddKey(new TimeLong(2.0), 0f);
            var segments = new BooleanCurveSegmentManager(curve, null);
            // SplitSegment returns its edits as operations, which are applied through the command
            // below.
            Assert.True(segments.SplitSegment(out var operations, new TimeLong(1.0)));
            var commands = new EntitiesCommandManager(true);

            commands.Do(new EditBoolCurveCommand(null, curve, operations));
            Assert.Equal(2, segments.GenerateSegments().Count);

            commands.Undo();
            var whole = Assert.Single(segments.GenerateSegments());
            Assert.Equal((new TimeLong(0.0), new TimeLong(2.0)), (whole.segmentRange.start, whole.segmentRange.end));
        }
    }
}

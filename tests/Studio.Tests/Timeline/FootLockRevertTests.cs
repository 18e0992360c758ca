/*
 * Covers reverting and upgrading a take layer's foot locks from its row. TakeWith builds the
 * confirmation dialog along with the timeline, gives the layer the detector passed in, and returns
 * the single row. Each fact then adds a lock by hand at 1 s, confirms the row's action in the
 * dialog, and checks what the curve holds at 1 s afterwards.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Entities.Animation.Constraints;
using EntityTypes;
using Assets.Studio2.Scripts.UI.Elements;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class FootLockRevertTests : TimelineTestBase
    {
        ConfirmationDialogPanel dialog;

        /// <summary>The take's layer with a detector, as a recorded take has; the body slides along X on the floor, so only the legacy detector locks it.</summary>
        async Task<LACSLayerNameEntry> TakeWith(LocomotionConstraint detector)
        {
            await RecordTake(() => { dialog = View.Create<ConfirmationDialogPanel>(); Timeline(); });
            // Null leaves the layer with no detector, which the last fact relies on.
            if (detector != null) Take.GetClips().Single().GetLayers().Single().action.constraints.Add(detector);
            return Assert.Single(UnityEngine.Object.FindObjectsOfType<LACSLayerNameEntry>());
        }

        [Fact]
        public async Task Reverting_a_layer_s_edited_foot_locks_from_its_row_after_confirming_gives_back_the_detected_ones()
        {
            var row = await TakeWith(new LocomotionConstraint());
            // A hand-made lock at 1 s. The plain detector never locks this sliding body, so
            // reading 0 there after reverting shows the locks were detected again.
            FootLocks.leftFootLock.AddKey(new TimeLong(1.0), 1f);

            row.ResetLocomotionValues();
            Assert.Equal("Revert foot locks?", dialog.Title);
            dialog.OnConfirm();

            Assert.Equal(0f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.0)));
            Assert.False(dialog.IsVisible);
        }

        [Fact]
        public async Task Upgrading_a_legacy_layer_swaps_its_detector_and_detects_again_and_undo_brings_the_legacy_one_back()
        {
            // heightThreshold is set to 0.1 so the upgrade can be seen to carry it over to the new
            // detector.
            var legacy = new LocomotionLegacyConstraint { heightThreshold = 0.1f };
            var row = await TakeWith(legacy);
            var constraints = Take.GetClips().Single().GetLayers().Single().action.constraints;
            FootLocks.leftFootLock.AddKey(new TimeLong(1.0), 1f);

            row.UpgradeLocomotionValues();
            dialog.OnConfirm();

            // The layer must hold one detector of the plain type, not the legacy subclass.
            // LocomotionLegacyConstraint also counts as a LocomotionConstraint, which is why the
            // IsNotType check is needed.
            var upgraded = Assert.Single(constraints.OfType<LocomotionConstraint>());
            Assert.IsNotType<LocomotionLegacyConstraint>(upgraded);
            Assert.Equal(0.1f, upgraded.heightThreshold);
            Assert.Equal(0f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.0)));
            ActiveScene.Undo();
            // Undo must put back the very same legacy instance, not an equal copy.
            Assert.Same(legacy, constraints.OfType<LocomotionConstraint>().Single());
        }

        [Fact]
        public async Task Reverting_a_layer_without_a_foot_lock_detector_tells_the_user_and_keeps_its_locks()
        {
            var row = await TakeWith(null);
            FootLocks.leftFootLock.AddKey(new TimeLong(1.0), 1f);

            row.ResetLocomotionValues();
            dialog.OnConfirm();

            // With nothing to revert to, an error popup names the layer, and the hand-made lock
            // keeps its value of 1.
            Assert.Equal("Layer 'Body' has no foot-lock detection to revert to", UnityEngine.Object.FindObjectOfType<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>().ErrorDescription);
            Assert.Equal(1f, FootLocks.leftFootLock.Evaluate(new TimeLong(1.0)));
        }
    }
}

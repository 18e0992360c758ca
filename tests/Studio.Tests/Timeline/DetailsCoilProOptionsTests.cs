/*
 * Builds a details panel with a Coil Pro options section, connects a coil and clicks its outliner
 * row to select it. The tests then work the options through buttons and by typing a height in
 * centimetres. Flipping the coil, toggling the mesh and the capture space, and a manual height
 * each reach the coil component, and undo takes the height back. While recording the height field
 * is hidden, and once the coil is deselected a typed height changes nothing. Type waits for the
 * field's async void submit handler through a counting SynchronizationContext, so no handler
 * outlives the test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Entities.Components.LiveInput;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Timeline
{
    /// <summary>The Coil Pro options in the details of a Coil Pro clicked in the outliner.</summary>
    public class DetailsCoilProOptionsTests : Devices.DevicesTestBase
    {
        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            SceneView.CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<MeshRenderer>());
        }

        /// <summary>
        /// Returns the options view, the selected coil's component and the centimetre input inside
        /// the height field.
        /// </summary>
        async Task<(CoilProOptionsView options, CoilProComponent coil, TMP_InputField cm)> SelectedCoilOptions()
        {
            await Start(openScene: true);
            var height = View.Create<MeasurementInputField>();
            var options = View.Create<CoilProOptionsView>(o => Scene.Set(o, "_coilHeightInputField", height));
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", options));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
            var cm = Scene.Get<TMP_InputField>(height, "_cmInputField");
            // When editing ends on the centimetre field, the measurement field applies the value,
            // so typed text reaches the options view.
            cm.onEndEdit.AddListener(_ => height.ApplyInputFieldValue());
            Connect(SimulatedDeviceKind.CoilPro, "Coil A", usb: false);
            PlayerLoop.Tick();
            // Clicking the row's double-click behaviour selects the coil, which makes the section
            // visible.
            Click(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single().GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());
            Assert.True(section.IsSectionVisible);
            return (options, Presenter.CoilProHandler.GetCoilProComponent(Presenter.CoilProHandler.GetAllSceneItems().Single()), cm);
        }

        /// <summary>
        /// Wraps a toggle in a button, so Click goes through onClick the way the UI does.
        /// </summary>
        Button ButtonFor(UnityEngine.Events.UnityAction toggle)
        {
            var button = View.Create<Button>();
            button.onClick.AddListener(toggle);
            return button;
        }

        /// <summary>Types and presses Enter, then waits for the field's submit handler (async void: it deselects a moment later, off this thread),
        /// which would otherwise outlive the test and fail on the torn-down statics, ending the test process.</summary>
        static void Type(TMP_InputField field, string text)
        {
            // The current context is kept, and the counting context is installed while typing so
            // async void handlers started then register with it.
            var (was, handlers) = (SynchronizationContext.Current, new PendingHandlers());
            SynchronizationContext.SetSynchronizationContext(handlers);
            try
            {
                Scene.Click(field);
                Input.TypeText(text + "\n");
                PlayerLoop.RunFrames(2);
            }
            finally { SynchronizationContext.SetSynchronizationContext(was); }
            // Once the old context is back, this waits up to five seconds for every handler to
            // finish; the assertion fails if any is still running.
            Assert.True(SpinWait.SpinUntil(() => handlers.Count == 0, 5000));
        }

        /// <summary>Counts the async void handlers started under it until they end.</summary>
        sealed class PendingHandlers : SynchronizationContext
        {
            /// <summary>
            /// Interlocked is used because handlers can finish on another thread.
            /// </summary>
            public int Count;
            /// <summary>
            /// An async void method calls OperationStarted on the current context when it starts
            /// and OperationCompleted when it ends.
            /// </summary>
            public override void OperationStarted() => Interlocked.Increment(ref Count);
            public override void OperationCompleted() => Interlocked.Decrement(ref Count);
        }

        [Fact]
        public async Task Flipping_the_coil_and_typing_a_manual_height_land_on_the_coil_and_undo_takes_the_height_back()
        {
            var (options, coil, cm) = await SelectedCoilOptions();
            Click(ButtonFor(options.ToggleIsInverted));
            Assert.True(coil.IsUpsideDown() && options.IsInverted);
            var (mesh, space) = (options.MeshShown, options.CaptureSpaceShown);
            Click(ButtonFor(options.ToggleMeshShown));
            Click(ButtonFor(options.ToggleCaptureSpaceShown));
            Assert.Equal((!mesh, !space), (options.MeshShown, options.CaptureSpaceShown));
            Assert.Equal(!space, coil.IsCaptureSpaceVisible);

            Click(ButtonFor(options.ToggleUsesCustomHeight));
            Assert.True(coil.UseCustomHeight && options.ShowCustomHeightInputField);
            Type(cm, "150");
            // 150 cm becomes 1.5 m, compared to three decimal places, and the height from the
            // floor follows it.
            Assert.Equal(1.5f, coil.CustomHeight, 3);
            Assert.Equal(1.5f, coil.GetHeightFromFloor(), 3);

            // A single undo sets the custom height back to 0.
            ActiveScene.Undo();
            Assert.Equal(0f, coil.CustomHeight);
        }

        [Fact]
        public async Task While_recording_the_manual_height_field_is_hidden_and_with_the_coil_deselected_a_typed_height_goes_nowhere()
        {
            var (options, coil, cm) = await SelectedCoilOptions();
            Click(ButtonFor(options.ToggleUsesCustomHeight));
            StudioUIManager.uiContextManager.SetIsRecording(true);
            // While recording, neither the edit options nor the height field are offered.
            try { Assert.False(options.AreEditOptionsAvailable || options.ShowCustomHeightInputField); }
            finally { StudioUIManager.uiContextManager.SetIsRecording(false); }

            Presenter.ClearSceneItemSelection();
            // With no selection the section has no content, so the typed height never reaches the
            // coil.
            Type(cm, "150");
            Assert.False(options.HasContent);
            Assert.Equal(0f, coil.CustomHeight);
        }
    }
}

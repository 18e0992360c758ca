/*
 * Checks the device diagnostics in the selection details panel. BeforeSceneOpens builds the panel
 * from hand-wired entries: one hip sensor for the suit, and wrist and thumb sensors for the left
 * glove. Each sensor opens the shared sensor data panel on hover. The tests pair a glove or suit
 * to an actor, or play a recorded take, then read the sensor state through Hover. A status flag
 * set on a simulated device, or on a recorded sensor component, should show as "Oversaturated". A
 * clear flag should show as "OK".
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using GarmeDor.models.assets;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Stubs.DeviceService;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The selection details' device diagnostics: the sensors of the selected actor's suit and gloves, live or as a take played them.</summary>
    public class SelectionDiagnosticsTests : DevicesTestBase
    {
        SceneDeviceDiagnostics diagnostics;
        SmartsuitDiagnosticsEntry body;
        SmartgloveDiagnosticsEntry left;
        DeviceSensorsDataPanel data;
        DeviceSensorEntry hip, wrist, thumb;

        /// <summary>
        /// Each sensor entry gets a hook with the sensor data panel's identity, set into its
        /// private field. Hovering the entry then opens that panel.
        /// </summary>
        DeviceSensorEntry Sensor() => View.Create<DeviceSensorEntry>(e =>
        {
            var hook = e.gameObject.AddComponent<FloatingPanelHookOnRequest>();
            hook.identity = FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL;
            Scene.Set(e, "floatingPanelHookOnRequest", hook);
        });

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            data = View.Create<DeviceSensorsDataPanel>();
            (hip, wrist, thumb) = (Sensor(), Sensor(), Sensor());
            // The suit entry knows only the hip sensor, and the glove entry only the wrist and
            // thumb. Other sensor types have no entry to show them.
            body = View.Create<SmartsuitDiagnosticsEntry>(d => Scene.Set(d, "sensors", new SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry> { [SmartsuitMCUSensorType.Hip] = hip }));
            left = View.Create<SmartgloveDiagnosticsEntry>(d => Scene.Set(d, "sensors",
                new SerializedDictionary<SmartgloveMCUSensorName, DeviceSensorEntry> { [SmartgloveMCUSensorName.Wrist] = wrist, [SmartgloveMCUSensorName.Thumb] = thumb }));
            diagnostics = View.Create<SceneDeviceDiagnostics>(d =>
            {
                Scene.Set(d, "bodyDiagnosticsEntry", body);
                Scene.Set(d, "leftHandDiagnosticsEntry", left);
                // Fill gives every still-empty serialized reference its own new child. Body and
                // left-hand entries are set first, so Fill leaves them alone.
                Fill(d);
                // Each pass fills components added by the pass before, so three passes reach three
                // levels deep. Fill touches only null fields, so parts already filled stay
                // unchanged.
                for (var level = 0; level < 3; level++) // the Coil Pro entries' references and theirs, as their prefabs hold them
                    foreach (var part in d.GetComponentsInChildren<CoilProDiagnosticsEntryBase>(true).SelectMany(e => e.GetComponentsInChildren<MonoBehaviour>(true))) Fill(part);
            });
            // The diagnostics are the content of the panel's only section.
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", diagnostics));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
        }

        /// <summary>
        /// Single throws unless exactly one live input component carries the device's id.
        /// </summary>
        BaseLiveInputComponent Input(SimulatedDevice device) => ActiveScene.world.GetComponents<BaseLiveInputComponent>().Single(c => c.DeviceID == device.DeviceId);

        /// <summary>Hovers the sensor; what its tooltip says of the saturation the device has (EMF on a glove, the gyroscope on a suit).</summary>
        string Hover(DeviceSensorEntry sensor, bool glove)
        {
            sensor.OnPointerEnter();
            // This returns null when hovering didn't open the data panel. Exiting afterwards
            // closes the panel again for the next hover.
            var shown = data.IsVisible ? (glove ? data.EMFStatus : data.GyroscopeSaturatedValue) : null;
            sensor.OnPointerExit();
            return shown;
        }

        [Fact]
        public async Task The_selected_actors_glove_shows_each_sensors_live_state_on_hover()
        {
            var (actor, _) = await PairedSelectedActor();
            var glove = Connect(SimulatedDeviceKind.GloveLeft, "Left glove", usb: false);
            // The flag array is indexed by sensor name. Only the wrist is marked saturated, so the
            // thumb keeps a clear flag and reads "OK".
            glove.SensorStatusFlags[(int)SmartgloveMCUSensorName.Wrist] = (byte)MCUSensorStatusFlags.EmfSaturated;
            Presenter.PairLiveInputWithActor(actor.GetComponentInChildren<NewtonComponent>(), Input(glove));
            PlayerLoop.Tick();

            // Only a left glove is paired, so the right-hand side reports nothing.
            Assert.True(diagnostics.HasPairedLeftHandDevice && !diagnostics.HasPairedRightHandDevice);
            Assert.True(left.IsSmartglove && left.ShowLiveData);
            Assert.StartsWith("Left glove", left.DeviceName);
            Assert.Equal("Oversaturated", Hover(wrist, glove: true));
            Assert.Equal("OK", Hover(thumb, glove: true));
        }

        [Fact]
        public async Task The_selected_actors_suit_diagram_switches_its_boost_mode_but_not_while_recording()
        {
            var (_, suit) = await PairedSelectedActor();
            Assert.True(body.HasDeviceBoostMode && body.IsBoostModeToggleable);
            // The suit reports 100 fps before boost mode and 200 fps after. The device applies the
            // toggle asynchronously, so the test waits for it with Until.
            Assert.Equal("100 fps", body.DeviceFpsCount);
            body.ToggleBoostMode();
            Assert.True(await Until(() => suit.BoostMode));
            Assert.Equal("200 fps", body.DeviceFpsCount);

            StudioUIManager.uiContextManager.SetIsRecording(true);
            // Recording is reset in finally, so a failing check doesn't leave it on for later
            // tests.
            try { Assert.False(body.IsBoostModeToggleable); }
            finally { StudioUIManager.uiContextManager.SetIsRecording(false); }
        }

        [Fact]
        public async Task Clicking_a_take_shows_the_sensors_of_the_suit_it_was_recorded_with_as_the_playhead_finds_them()
        {
            await Start(openScene: true);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            await RecordTake(actor);
            // Selecting the take's clip makes the diagnostics show the suit it was recorded with
            // instead of live data.
            Presenter.SetActiveClip(Presenter.ClipHandler.GetAllSceneItems().Single());
            PlayerLoop.Tick();

            Assert.True(diagnostics.HasPairedBodyDevice);
            Assert.False(diagnostics.HasUnsupportedBodyDevice || body.ShowLiveData);
            Assert.Equal("OK", Hover(hip, glove: false));

            var suitEntity = actor.GetComponentInChildren<NewtonComponent>().GetPairedDevices().Single().entity;
            // The flag is changed on the recorded hip sensor after the first hover read "OK".
            suitEntity.GetComponentsInChildren<MCUSensorComponent>().Single(s => s.sensorType == (byte)SmartsuitMCUSensorType.Hip).statusFlags = (byte)MCUSensorStatusFlags.GyroscopeSaturated;
            // Moving the playhead makes the diagnostics read the sensors again, so the hover now
            // shows the new flag.
            ActiveScene.worldAnimatorController.GoTo(new TimeLong(1.0)); // the user moves the playhead
            Assert.Equal("Oversaturated", Hover(hip, glove: false));
        }
    }
}

/*
 * Builds a suit diagnostics diagram from one data panel and three sensor entries, of which only
 * the hip and chest are mapped to sensor types. It then connects a simulated wireless suit whose
 * hip sensor reports a saturated gyroscope. Hovering an entry drives the single shared data panel,
 * so the test checks the panel's visibility and values as the pointer moves over the mapped
 * entries and then the spare one.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Stubs.DeviceService;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The live sensor diagram of a suit, as the scene's diagnostics panel and the device manager show it.</summary>
    public class SensorDiagnosticsTests : DevicesTestBase
    {
        [Fact]
        public async Task A_live_suit_shows_each_sensor_and_hovering_one_shows_its_saturation_but_not_for_a_sensor_without_data()
        {
            await Start();
            var data = View.Create<DeviceSensorsDataPanel>();
            // Each entry gets its own floating panel hook with the sensors-data identity, set into
            // its private field by name, so that hovering it can reach the shared data panel.
            DeviceSensorEntry Sensor() => View.Create<DeviceSensorEntry>(e =>
            {
                var hook = e.gameObject.AddComponent<FloatingPanelHookOnRequest>();
                hook.identity = FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL;
                Scene.Set(e, "floatingPanelHookOnRequest", hook);
            });
            var (hip, chest, spare) = (Sensor(), Sensor(), Sensor());
            var diagram = View.Create<SmartsuitDiagnosticsEntry>(d => Scene.Set(d, "sensors",
                new SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry> { [SmartsuitMCUSensorType.Hip] = hip, [SmartsuitMCUSensorType.Chest] = chest }));
            var suit = Connect(SimulatedDeviceKind.Suit, "Ada's suit", usb: false);
            // The status array is indexed by the sensor type's integer value. Only the hip gets
            // the saturated flag, so the chest reads OK further down.
            suit.SensorStatusFlags[(int)SmartsuitMCUSensorType.Hip] = (byte)MCUSensorStatusFlags.GyroscopeSaturated;

            diagram.SetLiveDiagnosticsDevice(Runtime.JalvorixDeviceManager.Devices.Single(d => d.DeviceID == suit.DeviceId));
            Assert.True(diagram.IsSmartsuit);
            Assert.StartsWith("Ada's suit", diagram.DeviceName);
            Assert.Null(hip.SensorTooltipText);

            hip.OnPointerEnter();
            Assert.True(data.IsVisible);
            Assert.Equal("Hip", data.SensorName);
            Assert.Equal("Oversaturated", data.GyroscopeSaturatedValue);
            hip.OnPointerExit();
            chest.OnPointerEnter();
            Assert.Equal("OK", data.GyroscopeSaturatedValue);
            chest.OnPointerExit();
            Assert.False(data.IsVisible);

            // The spare entry was never put into the diagram's map, so it has no data: its tooltip
            // says so and hovering it leaves the panel hidden.
            Assert.Equal("Sensor data unavailable", spare.SensorTooltipText);
            spare.OnPointerEnter();
            Assert.False(data.IsVisible);
        }
    }
}

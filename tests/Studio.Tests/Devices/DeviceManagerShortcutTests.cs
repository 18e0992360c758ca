/*
 * Checks that Escape closes the device manager and that the panel remembers its last tab. Only the
 * info and wifi tabs are registered, a suit is connected, and selecting its entry in the devices
 * list opens the manager. After switching to info, closing with Escape and selecting the entry
 * again must show the info tab rather than the wifi tab it first opened on.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi;
using Stubs.DeviceService;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The device manager opened from the devices list, and closed from the keyboard.</summary>
    public class DeviceManagerShortcutTests : DevicesTestBase
    {
        [Fact]
        public async Task Escape_closes_the_device_manager_and_it_reopens_on_the_tab_it_was_left_on()
        {
            await Start();
            // The wifi tab needs its connection status panel before the manager can show it.
            var manager = View.Create<DeviceManagerFloatingPanel>(p => Scene.Set(p, "_panels", new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel>
                { [DevicePropertiesPanelView.Info] = View.Create<DeviceManagerInfoPanel>(), [DevicePropertiesPanelView.Wifi] = View.Create<DeviceManagerWifiPanel>(w => Scene.Set(w, "_connectionStatus", View.Create<DeviceWifiConnectionStatusPanel>())) }));
            var list = View.Create<DeviceManagerDevicesList>();
            var devices = View.Create<ConnectedDevicesManager>(m => Scene.Set(m, "prefabSource", Prefab<ConnectedDevicesEntry>().gameObject));
            Connect(SimulatedDeviceKind.Suit, "Suit");
            list.OpenFloatingPanel();
            // The tick lets the devices list build an entry for the newly connected suit.
            UnityEngine.PlayerLoop.Tick();
            devices.GetComponentsInChildren<ConnectedDevicesEntry>().Single().RequestSelect();
            Assert.True(manager.IsVisible && manager.IsWifiPanelActive);
            // Switching to info here is what the reopened manager must come back to.
            manager.SetDevicePanel(DevicePropertiesPanelView.Info);

            Press(Key.Escape);
            Assert.False(manager.IsVisible);
            list.OpenFloatingPanel();
            devices.GetComponentsInChildren<ConnectedDevicesEntry>().Single().RequestSelect();
            Assert.True(manager.IsVisible && manager.IsInfoPanelActive);
        }
    }
}

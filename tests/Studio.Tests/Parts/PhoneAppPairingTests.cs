/*
 * Drives the device-list view with a simulated phone app. A shared helper boots the dashboard,
 * builds the list view, connects the phone to the device service singleton and ticks the player
 * loop so the list and the detection toast catch up. One test pairs through the toast's button and
 * unpairs from the entry. The other empties the command API key and expects the pairing request to
 * be denied. Each test disconnects its phone in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Entities.Persistence.Notifications;
using Studio.Tests.Dashboard;
using Stubs.DeviceService;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Parts
{
    /// <summary>The Face Capture phone app as the device list shows it: found by the device service, paired from its toast, unpaired from its entry.</summary>
    public class PhoneAppPairingTests : DashboardTestBase
    {
        /// <summary>
        /// Returns the view, its one entry and the detection toast. The toast is removed from the
        /// notification system before it is handed back, so the test presses its button directly.
        /// Assert.Single fails unless exactly one entry was built.
        /// </summary>
        async Task<(ConnectedPhoneAppsManager list, ConnectedPhoneAppsEntry entry, INotification toast)> PhoneShowsUp(SimulatedDevice phone)
        {
            await Boot();
            // The entry prefab's game object is written into the manager's private prefabSource
            // field during creation, before the phone connects and the entry is read back from the
            // private entries field.
            var list = View.Create<ConnectedPhoneAppsManager>(m => Scene.Set(m, "prefabSource", View.Prefab<ConnectedPhoneAppsEntry>().gameObject));
            DeviceService.Instance.Connect(phone);
            // One tick lets the view and the notifications react to the connection; the toast
            // lookup and the entry check below rely on it.
            PlayerLoop.Tick();
            var toast = NotificationSystem.notifications.LastOrDefault(n => n.Message == $"Face Capture app detected - {phone.Name}");
            NotificationSystem.RemoveNotification(toast);
            return (list, Assert.Single(Scene.Get<List<ConnectedPhoneAppsEntry>>(list, "entries")), toast);
        }

        [Fact]
        public async Task A_phone_app_that_shows_up_pairs_from_its_toast_and_unpairs_from_its_entry()
        {
            // The GUID in the device id keeps the phones of different tests apart in the shared
            // device service.
            var phone = new SimulatedDevice(SimulatedDeviceKind.PhoneApp, "phone-" + Guid.NewGuid().ToString("N"), "Pixel", 0, 0);
            try
            {
                var (list, entry, toast) = await PhoneShowsUp(phone);
                Assert.True(list.HasPhones);
                Assert.Equal("Click to send paring request", entry.StatusMessage);

                toast.ButtonAction(); // "Connect"
                // Pairing completes asynchronously, so the test polls with Until instead of
                // asserting right after the button press.
                await Until(() => entry.IsDevicePaired);
                Assert.Equal(Runtime.loginAPI.user.userId.Value, phone.PairedUserId);
                Assert.Equal("Click to unpair from app", entry.StatusMessage);

                entry.Unpair();
                await Until(() => !entry.IsDevicePaired);
                Assert.True(entry.ShowConnectButton);
                // The phone is disconnected here so that HasPhones can be checked. The finally
                // block disconnects it again, so a second Disconnect of the same id must not throw
                // for this test to pass.
                DeviceService.Instance.Disconnect(phone.DeviceId);
                PlayerLoop.Tick();
                Assert.False(list.HasPhones);
            }
            finally
            {
                DeviceService.Instance.Disconnect(phone.DeviceId);
            }
        }

        [Fact]
        public async Task Without_a_command_api_key_the_app_refuses_the_pairing_and_offers_connect_again()
        {
            var phone = new SimulatedDevice(SimulatedDeviceKind.PhoneApp, "phone-" + Guid.NewGuid().ToString("N"), "Pixel", 0, 0);
            try
            {
                var (_, entry, _) = await PhoneShowsUp(phone);
                var denied = 0;
                // The handler is attached before the key is emptied and the request is sent, so
                // the denial cannot be raised before anyone listens.
                entry.value.onDevicePairRequestDenied += (_, _) => denied++;
                StudioRuntimeUnity.playerPrefs.studioSettingsOptions.commandApiKey.Value = "";

                entry.RequestPairing();
                await Until(() => denied == 1);
                Assert.Null(phone.PairedUserId);
                Assert.True(entry.ShowConnectButton);
            }
            finally
            {
                DeviceService.Instance.Disconnect(phone.DeviceId);
            }
        }
    }
}

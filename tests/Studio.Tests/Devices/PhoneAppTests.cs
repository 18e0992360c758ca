/*
 * Checks phone app entries in the devices list. A simulated phone connects over USB, and Until
 * runs frames until the manager lists it. Requesting pairing from the entry records on the phone
 * the command key and the signed-in user's id, and unpairing clears the user. A phone already
 * paired to another user keeps that pairing, and the entry stops waiting.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList;
using Entities.Persistence.Notifications;
using Stubs.DeviceService;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The Face Capture phone apps in the devices list, paired through the runtime's remote API device manager.</summary>
    public class PhoneAppTests : DevicesTestBase
    {
        [Fact]
        public async Task A_detected_phone_app_is_paired_from_its_entry_and_unpaired_again()
        {
            await Start();
            View.Create<DeviceManagerDevicesList>();
            // The manager clones its entries from a prefab kept under the base's inactive assets
            // object, so the template itself never runs.
            var apps = View.Create<ConnectedPhoneAppsManager>(m => Scene.Set(m, "prefabSource", Prefab<ConnectedPhoneAppsEntry>().gameObject));
            var phone = Connect(SimulatedDeviceKind.PhoneApp, "Ada's phone");
            // Detection happens over frames, so the test waits for it rather than asserting at
            // once.
            Assert.True(await Until(() => apps.HasPhones));
            var entry = apps.GetComponentInChildren<ConnectedPhoneAppsEntry>();
            // The wording is compared exactly, so any change to the entry's text breaks this
            // assertion.
            Assert.Equal("Click to send paring request", entry.StatusMessage);
            Assert.Contains(NotificationSystem.notifications, n => n.Message == "Face Capture app detected - Ada's phone");

            entry.RequestPairing();
            Assert.True(await Until(() => entry.IsDevicePaired));
            // The simulated phone records the key and user id it was paired with. This shows what
            // the runtime actually sent.
            Assert.Equal("1234", phone.CommandApiKey);
            Assert.Equal(Runtime.loginAPI.user.userId.Value, phone.PairedUserId);
            Assert.Equal("Click to unpair from app", entry.StatusMessage);

            // The result is asserted right after Unpair, without waiting frames, so unpairing must
            // take effect at once.
            entry.Unpair();
            Assert.Null(phone.PairedUserId);
            Assert.True(entry.ShowConnectButton);
            Assert.Contains(NotificationSystem.notifications, n => n.Message == "Face Capture app disconnected - Ada's phone");
        }

        [Fact]
        public async Task An_app_paired_to_another_studio_denies_the_request_and_the_entry_stops_waiting()
        {
            await Start();
            View.Create<DeviceManagerDevicesList>();
            var apps = View.Create<ConnectedPhoneAppsManager>(m => Scene.Set(m, "prefabSource", Prefab<ConnectedPhoneAppsEntry>().gameObject));
            var phone = Connect(SimulatedDeviceKind.PhoneApp, "Bo's phone");
            Assert.True(await Until(() => apps.HasPhones));
            // The phone is paired directly, as if another user did it, before the entry sends its
            // request.
            phone.Pair("other-key", "another-user");

            apps.GetComponentInChildren<ConnectedPhoneAppsEntry>().RequestPairing();
            // This is checked right after the request, without Until, so the denial must end the
            // pairing state at once.
            Assert.False(apps.GetComponentInChildren<ConnectedPhoneAppsEntry>().IsDevicePairing);
            Assert.Equal("another-user", phone.PairedUserId);
        }
    }
}

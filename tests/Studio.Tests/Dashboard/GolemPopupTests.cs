/*
 * Opens a scene and connects a simulated Golem, then checks the outliner's single live-input row
 * and the first-time popup. It then disconnects that device and connects a second Golem. The popup
 * must stay hidden the second time, and the shown flag must be set in player prefs.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.OnboardingViews;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using StudioRuntimes.Utilities;
using Stubs.DeviceService;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class GolemPopupTests : SceneView.OutlinerTestBase
    {
        [Fact]
        public async Task The_Golem_popup_opens_when_the_first_Golem_goes_live_and_not_for_the_next()
        {
            await OpenScene();
            var popup = OnCanvas<GolemFirstTimeConnectedFloatingPanel>();
            var first = Connect(SimulatedDeviceKind.Golem, "Golem A");
            Assert.Equal(DeviceLibrary.InputDevices.Golem, ((Assets.Studio2.Scripts.Views.SceneView.UILiveInput)Rows<SceneOutlinerLiveInputEntry>(SceneElementType.LiveInput).Single().value).InputDevice);
            Assert.True(popup.IsVisible);
            // Closing the popup first makes the later IsVisible check depend on the popup not
            // reopening, rather than on it simply staying open.
            popup.CloseFloatingPanel();

            DeviceService.Instance.Disconnect(first.DeviceId);
            Connect(SimulatedDeviceKind.Golem, "Golem B");
            Assert.False(popup.IsVisible);
            Assert.True(StudioRuntimeUnity.playerPrefs.golemFirstTimeConnectedShown);
        }
    }
}

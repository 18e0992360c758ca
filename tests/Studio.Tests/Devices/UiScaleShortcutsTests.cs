using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The Studio settings' UI scale through its keyboard shortcuts, which the settings panel listens for from the start.</summary>
    public class UiScaleShortcutsTests : DevicesTestBase
    {
        static readonly Key Mod = System.OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta; // the platform's shortcut preset

        [Fact]
        public async Task Mod_plus_minus_and_zero_scale_the_ui_by_five_percent_within_its_range_and_reset_it()
        {
            await Start();
            var settings = View.Create<StudioSettingsFloatingPanelView>();
            // Resetting first makes the presses start from 100.
            Press(Mod, Key.Digit0);
            Assert.Equal("100", settings.UIScaleText);
            // Equals is the plus key.
            Press(Mod, Key.Equals);
            Assert.Equal("105", settings.UIScaleText);

            for (int i = 0; i < 13; i++) Press(Mod, Key.Minus); // from 105, one more than the way down to half
            // Each press is 5 percent. The scale stops at 50 whatever presses remain, and
            // userScale stores it as a fraction, 50 as 0.5.
            Assert.Equal("50", settings.UIScaleText);
            Assert.Equal(0.5f, StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.Value);
            Press(Mod, Key.Digit0);
            Assert.Equal(1f, StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.Value);
        }
    }
}

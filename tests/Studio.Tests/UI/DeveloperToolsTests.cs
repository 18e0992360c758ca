/*
 * Tests the developer menu's handling of the profiler window. StartProfiler loads a setting that
 * turns the profiler GUI on or off, and initialises a viewer. It clears the settings before and
 * after, so they do not leak into later tests. ClickMenuButton presses and releases the left mouse
 * button near the top-left corner over two ticks. Clicking twice opens and then closes the window,
 * while with the setting off the viewer stays disabled and nothing opens.
 */
using Jalvorix.Configuration;
using Studio.Tests.Support;
using UnityEngine;
using Xunit;

namespace Studio.Tests.UI
{
    public class DeveloperToolsTests : UnityScene
    {
        JalvorixProfilerViewer StartProfiler(bool enabled)
        {
            SettingsManager.Current.Clear();
            SettingsManager.AddJson("{\"JalvorixProfiler\":{\"EnableStudioProfilerGUI\":" + (enabled ? "true" : "false") + "}}");
            var profiler = Create<JalvorixProfilerViewer>();
            profiler.Initialize(null);
            SettingsManager.Current.Clear();
            return profiler;
        }

        static void ClickMenuButton()
        {
            // The pointer is placed 50 pixels from the left and 20 from the top, where the test
            // expects the menu button.
            Input.mousePosition = new Vector3(50, Screen.height - 20, 0);
            Input.SetKey(KeyCode.Mouse0, true);
            PlayerLoop.Tick();
            Input.SetKey(KeyCode.Mouse0, false);
            PlayerLoop.Tick();
        }

        [Fact]
        public void Developer_menu_button_opens_then_closes_the_profiler_window()
        {
            var menu = Create<DeveloperGUIWindowManager>();
            var profiler = StartProfiler(true);

            ClickMenuButton();
            Assert.Same(profiler, menu.openWindow);
            ClickMenuButton();
            Assert.Null(menu.openWindow);
        }

        [Fact]
        public void Profiler_stays_off_the_developer_menu_without_its_setting()
        {
            var menu = Create<DeveloperGUIWindowManager>();
            var profiler = StartProfiler(false);

            ClickMenuButton();
            Assert.False(profiler.enabled);
            Assert.Null(menu.openWindow);
        }
    }
}

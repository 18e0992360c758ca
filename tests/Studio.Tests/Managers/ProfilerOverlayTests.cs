using System.Reflection;
using Jalvorix.Configuration;
using Studio.Tests.Support;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The profiler window of the developer menu: its Subscribe/Unsubscribe and Minimise/Maximise buttons and the statistics it shows.</summary>
    public class ProfilerOverlayTests : UnityScene
    {
        static void ClickAt(float x, float y) // GUI coordinates, from the top left
        {
            // GUI y runs down from the top and Input y up from the bottom. On a 600-high screen, y
            // = 20 becomes 580.
            Input.mousePosition = new Vector3(x, Screen.height - y, 0);
            // One tick with the button down and one with it up, so the GUI sees a full click.
            Input.SetKey(KeyCode.Mouse0, true);
            PlayerLoop.Tick();
            Input.SetKey(KeyCode.Mouse0, false);
            PlayerLoop.Tick();
        }

        /// <summary>
        /// Private field holding the text the window last drew.
        /// </summary>
        static string Shown(JalvorixProfilerViewer viewer) => (string)typeof(JalvorixProfilerViewer).GetField("guiText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);

        [Fact]
        public void Subscribing_shows_the_frame_memory_and_log_statistics_minimising_shortens_them_and_unsubscribing_asks_again()
        {
            Create<DeveloperGUIWindowManager>();
            var viewer = Create<JalvorixProfilerViewer>();
            SettingsManager.AddJson("{\"JalvorixProfiler\":{\"EnableStudioProfilerGUI\":true}}");
            // The settings are cleared even if Initialize throws, so the enable flag does not
            // reach other tests.
            try { viewer.Initialize(Prefab<StudioRuntimeUnity>()); } // the runtime passes on the log messages
            finally { SettingsManager.Current.Clear(); }
            ClickAt(50, 20); // the developer menu's Profiler button opens the window below it
            // Carriage returns are dropped so the check does not depend on the platform's line
            // endings.
            Assert.EndsWith("Please subscribe first.\n", Shown(viewer).Replace("\r", ""));

            ClickAt(40, 50); // Subscribe
            Assert.Contains("FPS: avg | 1% | 0.1% [#samples] ", Shown(viewer));
            Assert.Contains("Logs: log | warning | error | exception 0 | 0 | 0 | 0", Shown(viewer));
            Assert.Contains("Total Used | Reserved Memory: ", Shown(viewer));

            ClickAt(150, 50); // Minimise, beside Unsubscribe
            Assert.Contains("Logs: 0l | 0w | 0er | 0ex", Shown(viewer));
            // Minimising narrows the window from 480 to 290 and keeps its height of 342.
            Assert.Equal(new Vector2(290, 342), viewer.GetWindowSize());
            ClickAt(150, 50); // Maximise
            Assert.Equal(new Vector2(480, 342), viewer.GetWindowSize());

            ClickAt(40, 50); // Unsubscribe
            Assert.Contains("Please subscribe first.", Shown(viewer));
        }
    }
}

/*
 * Checks the scene header's tools. Mirroring flips the config's mirrored state. Presentation mode
 * moves the scene layout's top edge, from -54 back to 0. Scene settings open the settings panel on
 * its scene tab, and the header tools bar hides during calibration. Every panel the tools act on
 * is created before the tools controller.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.SceneView.UI.SceneHeader;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The scene header's tools bar and the scene layout under it.</summary>
    public class SceneToolsTests : DevicesTestBase
    {
        [Fact]
        public async Task The_tools_mirror_the_camera_enter_presentation_mode_and_open_the_scene_settings_and_hide_while_calibrating()
        {
            await Start();
            var views = View.Create<CameraViewsFloatingPanel>();
            var settings = View.Create<StudioSettingsFloatingPanelView>();
            var tools = View.Create<SceneToolsController>();
            var bar = View.Create<SceneHeaderToolsPanel>();
            var layout = View.Create<SceneLayoutElementsController>();

            tools.ToggleMirrorCameraState();
            Assert.True(tools.IsMirrorCameraEnabled);
            Assert.True(StudioUIManager.config.sceneViewMirroredState.Value);
            tools.TogglePresentationMode();
            // The layout applies the mode on a frame, so one tick is needed before its offset is
            // read.
            UnityEngine.PlayerLoop.Tick();
            Assert.True(tools.IsInPresentationMode);
            // An offsetMax.y of 0 puts the layout's top edge on its top anchor. A value of -54
            // keeps it 54 units below that anchor.
            Assert.Equal(0, ((RectTransform)layout.transform).offsetMax.y);
            tools.TogglePresentationMode();
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(-54, ((RectTransform)layout.transform).offsetMax.y);

            // The tools controller reports the camera views panel as open once the panel opens
            // itself.
            views.OpenFloatingPanel();
            Assert.True(tools.IsCameraViewsPanelOpen);
            tools.OpenSceneSettings();
            Assert.True(settings.IsVisible);
            Assert.True(settings.IsSceneTabActive);

            Assert.True(bar.ShowPanel);
            // Calibration mode is reset in finally, so a failing check doesn't leave it on for
            // later tests.
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            try { Assert.False(bar.ShowPanel); }
            finally { StudioUIManager.uiContextManager.SetIsInCalibrationMode(false); }
        }
    }
}

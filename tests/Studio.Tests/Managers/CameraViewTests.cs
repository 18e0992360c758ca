/*
 * Boots the dashboard, opens the camera views panel with a dummy analytics manager, and listens on
 * the UI manager's fixed camera view event. Asking for the top view during calibration raises
 * nothing; once calibration ends, the same request raises Top and closes the panel. It then checks
 * the rotation a top look-at gives, and which rotations a camera transform maps back to a fixed
 * view.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews;
using Studio.Tests.Dashboard;
using Studio2.Scripts.Models.DataClasses;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class CameraViewTests : DashboardTestBase
    {
        [Fact]
        public async Task Clicking_the_top_view_requests_it_for_the_3d_view_and_closes_the_panel_but_not_while_calibrating()
        {
            await Boot();
            var panel = View.Create<CameraViewsFloatingPanel>();
            Scene.Set(panel, "_mixPanelTrackingManager", new StudioMixPanelTrackingManagerDummy());
            panel.OpenFloatingPanel();
            // None stays if the event never fires, so the first assertion shows that nothing was
            // requested.
            FixedCameraViews requested = FixedCameraViews.None;
            System.EventHandler<FixedCameraViews> onRequested = (_, view) => requested = view;
            StudioUIManager.onFixedCameraViewRequested += onRequested;
            try
            {
                StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
                panel.SetCameraView(FixedCameraViews.Top);
                Assert.Equal(FixedCameraViews.None, requested);
                StudioUIManager.uiContextManager.SetIsInCalibrationMode(false);

                panel.SetCameraView(FixedCameraViews.Top);
                Assert.Equal(FixedCameraViews.Top, requested);
                Assert.False(panel.IsVisible);
            }
            finally { StudioUIManager.onFixedCameraViewRequested -= onRequested; }

            var look = new CameraLookAtArgs(new Vector3(0, 2, 0), FixedCameraViews.Top); // what the 3D view turns the camera to
            Assert.Equal(new Vector3(90, 180, 0), look.View.Rotation);
            // A (0, 180, 0) rotation is recognized as Front, while an arbitrary one such as (12,
            // 3, 0) matches no fixed view.
            Assert.Equal(FixedCameraViews.Front, new CameraTransform(Vector3.zero, new Vector3(0, 180, 0)).FixedView);
            Assert.Equal(FixedCameraViews.None, new CameraTransform(Vector3.zero, new Vector3(12, 3, 0)).FixedView);
        }
    }
}

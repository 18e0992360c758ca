/*
 * Drives the 3D viewport's camera controls through simulated keys and mouse, after the scene opens
 * with the Scene canvas shown. A camera with CameraNavigation is wired into the stage manager
 * before the scene opens. W is held first over a side panel, where the camera must not move, then
 * over the viewport, where it moves along its starting forward axis. Then a scroll, a right drag
 * and Home are checked against that starting pose.
 */
using System.Threading.Tasks;
using Studio.Tests.Support;
using Studio2.Scripts.Views.Entities3DView;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>The keys and the mouse over the 3D viewport: the main camera with its navigation under the stage manager.</summary>
    public class CameraFlyTests : SceneTestBase
    {
        Camera camera;

        protected override void BeforeSceneOpens()
        {
            camera = View.Create<Camera>();
            var navigation = camera.gameObject.AddComponent<CameraNavigation>();
            View.Create<MainEntitiesStageManager>(m => { Scene.Set(m, "mainCamera", camera); Scene.Set(m, "cameraNavigation", navigation); });
        }

        /// <summary>
        /// The key is down for one tick and released on the next, so each hold lasts one frame.
        /// </summary>
        static void Hold(KeyCode key) { Input.SetKey(key, true); PlayerLoop.Tick(); Input.SetKey(key, false); PlayerLoop.Tick(); }

        [Fact]
        public async Task Over_the_viewport_W_flies_the_wheel_zooms_a_right_drag_looks_around_and_Home_goes_back_to_the_front_view()
        {
            await OpenScene();
            StudioUIManager.uiContextManager.SetMainStudioCanvas(MainStudioCanvas.Scene);
            // Flight is measured as the projection of the camera's offset from start onto the
            // starting forward vector.
            var (start, forward) = (camera.transform.position, camera.transform.forward);
            View.Create<UnityEngine.UI.Image>(i => ((RectTransform)i.transform).sizeDelta = new Vector2(200, 200)); // a panel beside the viewport
            // The real pointer position is saved here and put back in finally.
            var pointer = Input.mousePosition;
            try
            {
                Input.mousePosition = Vector3.zero; // over the panel: the keys are not the camera's
                PlayerLoop.Tick();
                Hold(KeyCode.W);
                Assert.Equal(start, camera.transform.position);

                // A tick follows each pointer move so the new position is seen before the key goes
                // down.
                Input.mousePosition = new Vector3(500, 300);
                PlayerLoop.Tick();
                Hold(KeyCode.W);
                var flown = Vector3.Dot(camera.transform.position - start, forward);
                Assert.True(flown > 0, flown.ToString());
                // A positive scroll must carry the camera further forward than the W flight alone
                // did.
                Mouse.current.scroll.SetValue(new Vector2(0, 3));
                PlayerLoop.Tick();
                Assert.True(Vector3.Dot(camera.transform.position - start, forward) > flown);

                // The right button is pressed in both the legacy key state and the Input System
                // mouse; a 40-pixel horizontal delta is fed on the next tick, then both are
                // released.
                Input.SetKey(KeyCode.Mouse1, true);
                Mouse.current.rightButton.SetPressed(true);
                PlayerLoop.Tick();
                Mouse.current.delta.SetValue(new Vector2(40, 0));
                PlayerLoop.Tick();
                Input.SetKey(KeyCode.Mouse1, false);
                Mouse.current.rightButton.SetPressed(false);
                PlayerLoop.Tick();
                Assert.NotEqual(forward, camera.transform.forward);

                // Home must restore the starting forward vector exactly, since the check is plain
                // equality.
                Press(Key.Home);
                Assert.Equal(forward, camera.transform.forward);
            }
            finally { Input.mousePosition = pointer; }
        }
    }
}

/*
 * Checks panning and orbiting on a bare CameraNavigation, and that each pan or orbit is reported
 * in call order through ViewPortEvents.OnViewPortChanged, whose handler is removed in finally.
 */
using System.Collections.Generic;
using Studio.Tests.Support;
using Studio2.Scripts.Events;
using Studio2.Scripts.Views.Entities3DView;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class CameraNavigationTests : UnityScene
    {
        [Fact]
        public void Panning_drags_the_view_the_other_way_unless_mirrored_and_orbiting_keeps_the_camera_on_the_target()
        {
            var camera = Create<CameraNavigation>();
            var reported = new List<CameraNavigationOperationType>();
            System.EventHandler<CameraNavigationOperationType> track = (_, op) => reported.Add(op);
            ViewPortEvents.OnViewPortChanged += track;
            try
            {
                camera.PanCamera(new Vector2(10, 0));
                // A 10-pixel pan to the right moves the camera by -0.225 in x (0.0225 per pixel,
                // the opposite way); once mirrored, the same pan moves it +0.225, back to 0.
                Assert.Equal(-0.225f, camera.transform.position.x, 3);
                camera.SetHorizontallyMirrored(true);
                camera.PanCamera(new Vector2(10, 0));
                Assert.Equal(0f, camera.transform.position.x, 3);

                // From 5 m behind the target, a horizontal drag keeps the distance at 5 and the
                // camera facing the target (forward dotted with its direction is -1), while x
                // leaves 0.
                camera.transform.position = new Vector3(0, 0, -5);
                camera.RotateCameraAroundPosition(Vector3.zero, new Vector2(100, 0));
                Assert.Equal(5f, camera.transform.position.magnitude, 3);
                Assert.Equal(-1f, Vector3.Dot(camera.transform.forward, camera.transform.position.normalized), 3);
                Assert.NotEqual(0f, camera.transform.position.x, 3);
                camera.transform.position = new Vector3(5, 0, 0); // seen from the side, a vertical drag orbits up too
                camera.RotateCameraAroundPosition(Vector3.zero, new Vector2(0, 100));
                Assert.NotEqual(0f, camera.transform.position.y, 3);
                // Expected events: two pans, then two orbits.
                Assert.Equal(new[] { CameraNavigationOperationType.Pan, CameraNavigationOperationType.Pan, CameraNavigationOperationType.Orbit, CameraNavigationOperationType.Orbit }, reported);
            }
            finally { ViewPortEvents.OnViewPortChanged -= track; }
        }
    }
}

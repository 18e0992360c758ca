/*
 * Places a camera ten units back along -Z and binds a gizmo to it, then feeds synthetic pointer
 * events. It checks the translate and uniform scale deltas the gizmo reports through its events.
 */
using Studio.Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Axis = TransformGizmoActionAxis.TransformGizmoActionAxisEnum;

namespace Studio.Tests.Managers
{
    public class TransformGizmoTests : UnityScene
    {
        TransformGizmoBehaviour Gizmo()
        {
            var camera = Create<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            var gizmo = Create<TransformGizmoBehaviour>();
            gizmo.Init(camera);
            return gizmo;
        }

        /// <summary>
        /// Every pointer is pressed at (960, 540) and its delta is measured from there, so a
        /// position of (1060, 540) gives a delta of (100, 0). The drag object's name tells the
        /// gizmo which handle is held.
        /// </summary>
        static PointerEventData Pointer(Vector2 position, string handle = "translate_X") => new PointerEventData(null)
        {
            pressPosition = new Vector2(960, 540), position = position, delta = position - new Vector2(960, 540),
            pointerDrag = new GameObject(handle),
        };

        [Fact]
        public void DraggingTheXHandleRightMovesAlongX()
        {
            var gizmo = Gizmo();
            Vector3 moved = default;
            gizmo.gizmoTranslateEvent.AddListener((delta, axis) => moved = delta);
            gizmo.SetTransformGizmoActionAxis(Axis.TRANSLATE_X);

            gizmo.StartTransformDrag(Pointer(new Vector2(960, 540)));
            // This drags the X handle 100 px to the right.
            gizmo.TranslateDrag(Pointer(new Vector2(1060, 540)));

            Assert.True(gizmo.IsDragging);
            // Y and Z must stay within 1e-4, and the vector is printed if the assertion fails.
            Assert.True(moved.x > 0 && Mathf.Abs(moved.y) < 1e-4f && Mathf.Abs(moved.z) < 1e-4f, moved.ToString());
            gizmo.EndTransformDrag(Pointer(new Vector2(1060, 540)));
            Assert.False(gizmo.IsDragging);
        }

        [Fact]
        public void UniformScaleFromTheXHandleInvertsTheDrag()
        {
            var gizmo = Gizmo();
            var scaled = new System.Collections.Generic.List<Vector3>();
            gizmo.gizmoScaleEvent.AddListener((delta, axis) => scaled.Add(delta));
            gizmo.SetTransformGizmoActionAxis(Axis.SCALE_XYZ);

            gizmo.ScaleDrag(Pointer(new Vector2(1060, 540), "scale_Y"));
            // The same drag is applied first on the Y handle, then on the X handle.
            gizmo.ScaleDrag(Pointer(new Vector2(1060, 540), "scale_X"));

            Assert.True(scaled[0].x > 0);
            // The X handle negates the result, so its x is exactly the opposite of the Y handle's.
            Assert.Equal(-scaled[0].x, scaled[1].x);
        }
    }
}

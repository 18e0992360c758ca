/*
 * Checks the 3D view's transform gizmo. Before the scene opens, it creates a gizmo camera with a
 * Camera component, the gizmo, and a controller whose transformGizmoBehaviour field is set to that
 * gizmo. Drag mimics one press, drag and drop on a handle, sending each pointer event straight to
 * the gizmo. The first test switches the tool through position, rotate and scale and checks that
 * each drag changes the selected actor. The second checks that the gizmo hides in calibration mode
 * and when nothing is selected.
 */
using System.Threading.Tasks;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Studio2.Scripts.Controllers.TransformGizmo;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Axis = TransformGizmoActionAxis.TransformGizmoActionAxisEnum;

namespace Studio.Tests.Views3D
{
    /// <summary>The transform gizmo of the 3D view (its controller, the gizmo and the gizmo camera) over an open scene.</summary>
    public class TransformGizmoViewTests : SceneTestBase
    {
        TransformGizmoBehaviour gizmo;

        protected override void BeforeSceneOpens()
        {
            var camera = View.Create<Studio2.Scripts.Views.FreeForm.GizmoCameraBehaviour>(c => c.gameObject.AddComponent<Camera>());
            // Ten units back along Z, so the gizmo near the origin lies in front of the camera.
            camera.transform.position = new Vector3(0, 1, -10);
            gizmo = View.Create<TransformGizmoBehaviour>();
            View.Create<TransformGizmoController>(c => Scene.Set(c, "transformGizmoBehaviour", gizmo));
        }

        /// <summary>What the handle's event trigger does: picks its axis on press, then the drag from the screen's centre by the offset, then the drop.</summary>
        void Drag(Axis axis, Vector2 by)
        {
            var start = new Vector2(960, 540);
            // Vector3.back is (0, 0, -1): one unit from the gizmo toward the camera at z = -10.
            var front = gizmo.transform.position + Vector3.back; // where the handle is pressed: its side facing the camera
            // Every event measures delta from the press position, so a drag by (100, 0) gives a
            // delta of (100, 0).
            PointerEventData At(Vector2 p) => new(EventSystem.current)
                { pressPosition = start, position = p, delta = p - start, pointerDrag = gizmo.gameObject, pointerPressRaycast = new RaycastResult { worldPosition = front } };
            gizmo.SetTransformGizmoActionAxis(axis);
            gizmo.StartTransformDrag(At(start));
            // Chooses the drag call by the axis name's prefix; any other axis, such as SCALE_XYZ,
            // goes to ScaleDrag.
            if (axis.ToString().StartsWith("TRANSLATE")) gizmo.TranslateDrag(At(start + by));
            else if (axis.ToString().StartsWith("ROTATE")) gizmo.RotateDrag(At(start + by));
            else gizmo.ScaleDrag(At(start + by));
            gizmo.EndTransformDrag(At(start + by));
            // A tick after the drop lets the scene apply the result before the caller asserts.
            PlayerLoop.Tick();
        }

        [Fact]
        public async Task Dragging_the_gizmo_of_the_selected_actor_moves_rotates_and_scales_it_and_the_gizmo_follows()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(actor));
            // With the default select tool the gizmo stays hidden even though an actor is
            // selected.
            Assert.False(gizmo.ShowGizmos); // the toolbar's select tool
            StudioUIManager.config.transformControllerState.Value = TransformControllerState.Position;
            Assert.True(gizmo.ShowGizmos);
            Assert.True(gizmo.TranslateGizmo.activeSelf);
            Assert.False(gizmo.RotateGizmo.activeSelf);

            Drag(Axis.TRANSLATE_X, new Vector2(100, 0));
            var moved = actor.transform.localPosition;
            // A 100-pixel drag on X must move X by more than 0.01 while Y and Z stay within 1e-4;
            // the message shows the vector on failure.
            Assert.True(moved.X > 0.01f && System.Math.Abs(moved.Y) < 1e-4f && System.Math.Abs(moved.Z) < 1e-4f, moved.ToString());
            // The gizmo's world x matching the actor's X to three decimals shows it followed the
            // move.
            Assert.Equal(moved.X, gizmo.transform.position.x, 3);

            StudioUIManager.config.transformControllerState.Value = TransformControllerState.Rotate;
            Drag(Axis.ROTATE_Y, new Vector2(100, 0));
            // The actor's transform uses System.Numerics types, unlike the gizmo's UnityEngine
            // ones.
            Assert.NotEqual(System.Numerics.Quaternion.Identity, actor.transform.localRotation);

            StudioUIManager.config.transformControllerState.Value = TransformControllerState.Scale;
            // A vertical drag of 100 pixels on the uniform scale axis is expected to grow X above
            // 1.
            Drag(Axis.SCALE_XYZ, new Vector2(0, 100));
            Assert.True(actor.transform.localScale.X > 1, actor.transform.localScale.ToString());
        }

        [Fact]
        public async Task The_gizmo_is_hidden_while_calibrating_and_when_nothing_is_selected()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            StudioUIManager.config.transformControllerState.Value = TransformControllerState.Position;
            Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(actor));
            Assert.True(gizmo.ShowGizmos);
            // Calibration mode hides the gizmo even with a selection, and leaving it shows the
            // gizmo again.
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            Assert.False(gizmo.ShowGizmos);
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(false);
            Assert.True(gizmo.ShowGizmos);
            // Clearing the selection hides the gizmo even with the position tool still active.
            Presenter.ClearSceneItemSelection();
            Assert.False(gizmo.ShowGizmos);
        }
    }
}

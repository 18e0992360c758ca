/*
 * Checks the marker that follows the selected actor and becomes an edge arrow off screen.
 * BeforeSceneOpens puts a camera 5 units back and 1 up from the origin, and makes a 1920 by 1080
 * viewport centred at (960, 540). It wires the manager to the camera, the viewport and one
 * indicator. The test selects an actor, moves it far to the right and then behind the camera, and
 * finally clears the selection.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.UI.OffsetTargetIndicators;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class OffscreenIndicatorTests : SceneTestBase
    {
        TargetIndicator arrow;

        protected override void BeforeSceneOpens()
        {
            var camera = View.Create<Camera>();
            camera.transform.position = new Vector3(0, 1, -5);
            var viewport = View.Create<RectTransform>(r => { r.sizeDelta = new Vector2(1920, 1080); r.position = new Vector3(960, 540, 0); });
            arrow = View.Create<TargetIndicator>(t => Scene.Set(t, "rectTransform", t.transform));
            View.Create<OffscreenTargetIndicatorsManager>(m =>
            {
                Scene.Set(m, "mainCamera", camera);
                Scene.Set(m, "ViewArea3dContainer", viewport);
                Scene.Set(m, "targetIndicator", arrow);
            });
        }

        [Fact]
        public async Task The_selected_actor_gets_a_marker_that_turns_into_an_arrow_at_the_viewport_edge_when_it_walks_out_of_view()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Presenter.SelectSceneItem(Presenter.ActorHandler.GetSceneItem(actor));
            PlayerLoop.Tick();
            Assert.True(arrow.IsTargetIndicatorVisible);
            Assert.False(arrow.IsOffScreenTargetIndicatorVisible);
            // At the origin the actor is level with the camera in x, so the marker sits at the
            // viewport's centre, x 960.
            Assert.Equal(960f, arrow.transform.position.x, 0);

            actor.transform.localPosition = new System.Numerics.Vector3(50, 0, 0);
            PlayerLoop.Tick();
            Assert.True(arrow.IsOffScreenTargetIndicatorVisible);
            // At x 50 the actor is outside the view, so the marker switches to the arrow pinned to
            // the right edge: 1920 minus 20 gives 1900.
            Assert.Equal(1900f, arrow.transform.position.x, 0); // 20 px inside the right edge
            // The camera is at z −5, so z −10 puts the actor behind it, where projected screen
            // positions flip; the arrow is still expected on the right edge at 1900.
            actor.transform.localPosition = new System.Numerics.Vector3(3, 0, -10); // behind the camera, to the right
            PlayerLoop.Tick();
            Assert.Equal(1900f, arrow.transform.position.x, 0);

            // The cast picks the ISceneOutlinerItem overload, and clearing the selection hides the
            // marker.
            Presenter.SelectSceneItem((Assets.Studio2.Scripts.Views.SceneView.ISceneOutlinerItem)null);
            Assert.False(arrow.IsTargetIndicatorVisible);
        }
    }
}

/*
 * Checks that an actor added to the open scene gets a scene item from the presenter's actor
 * handler, with the actor's name.
 */
using System.Linq;
using System.Threading.Tasks;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class ScenePresenterTests : SceneTestBase
    {
        [Fact]
        public async Task Actor_added_to_the_open_scene_gets_its_outliner_item()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Assert.Equal(actor.name, Presenter.ActorHandler.GetSceneItem(actor).Name);
        }
    }
}

using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using GarmeDor.models.assets;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerTests : OutlinerTestBase
    {
        [Fact]
        public async Task Opening_a_scene_lists_its_actors_and_closing_it_empties_the_outliner()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(new[] { actor.name }, Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Select(r => r.displayName));

            var (team, project, scene) = (ActiveScene.teamId, ActiveScene.projectId, ActiveScene.sceneId);
            Runtime.UnloadScene(scene);
            UnityEngine.PlayerLoop.Tick();
            Assert.Empty(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor));

            ActiveScene = await Runtime.OpenScene(team, project, scene, null, false, false);
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(new[] { actor.name }, Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Select(r => r.displayName));
        }
    }
}

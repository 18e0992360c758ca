/*
 * Opens a scene, adds a default Person asset, and saves the world through WorldToFileHelper. It
 * then reads the file back with WorldSerializer and finds the entity by guid.
 */
using System.IO;
using System.Threading.Tasks;
using Entities.Persistence.Serializer;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Studio2.Scripts.Helpers;
using Xunit;

namespace Studio.Tests.Managers
{
    public class WorldFileTests : SceneTestBase
    {
        [Fact]
        public async Task Saving_the_current_world_writes_the_open_scenes_entities_to_the_data_folder()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            using var data = new TempPrefs();
            var helper = View.Create<WorldToFileHelper>();

            helper.SaveCurrentWorldToFile();
            // The file lives in the TempPrefs folder and is named after the world, or
            // "exportedWorld.entities" when the world has no name.
            var saved = WorldSerializer.LoadFromFileWorld(Path.Combine(data.Folder, ActiveScene.world.Name ?? "exportedWorld.entities"));
            Assert.Equal(actor.name, saved.FindEntity(actor.guid).name);
        }
    }
}

/*
 * Checks renaming through the outliner: a take, a two-actor group take, a clip folder and a
 * generic entity row. Each test opens the rename field, by the row's "Rename" menu item or by the
 * clips plus for a new folder. TypeName then types over the field and presses Enter. The test
 * checks both the scene object's name and the row's display name.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities;
using Entities.Components;
using GarmeDor.models.assets;
using Jalvorix.Configuration;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerRenameTests : OutlinerTestBase
    {
        [Fact]
        public async Task Typing_a_name_into_a_takes_row_renames_the_take_and_a_blank_name_keeps_it()
        {
            await OpenScene();
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            var row = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();

            // Choosing "Rename" from the row's context menu puts the row into rename state.
            Choose(row, "Rename");
            Assert.True(row.IsBeingRenamed);
            // A blank name ends the edit but keeps the name "Take 1", which RecordTake gives by
            // default.
            TypeName(row, " ");
            Assert.False(row.IsBeingRenamed);
            Assert.Equal("Take 1", row.displayName);

            Choose(row, "Rename");
            TypeName(row, "Walk");
            // The new name reaches the clip player itself, not only the row.
            Assert.Equal("Walk", take.name);
            Assert.Equal("Walk", row.displayName);
        }

        [Fact]
        public async Task Typing_a_name_into_a_two_actor_takes_row_renames_the_clip_group()
        {
            await OpenScene();
            var bo = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // A first suit is paired with Bo here. RecordTake then pairs a second suit with a
            // second actor, so two actors record together.
            var suit = Connect(Stubs.DeviceService.SimulatedDeviceKind.Suit, "Suit Bo");
            Presenter.PairLiveInputWithActor(bo.GetComponent<NewtonComponent>(), ActiveScene.world.GetComponents<Entities.Components.LiveInput.BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId));
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            // With two paired actors the recording comes out as a group clip, and that group is
            // what the row renames.
            Assert.Equal(Entities.Animation.ClipPlayer.ClipType.Group, take.clipType);
            var row = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();

            Choose(row, "Rename");
            TypeName(row, "Duet");
            Assert.Equal("Duet", take.name);
            Assert.Equal("Duet", row.displayName);
        }

        [Fact]
        public async Task Typing_a_name_into_a_folder_row_or_a_generic_entity_row_renames_them_in_the_scene()
        {
            SettingsManager.AddJson("{\"FeatureFlags\":{\"ShowGenericEntities\":true}}"); // the settings go at the test's end
            await OpenScene();
            // The entity is created as a prop, yet its row is looked up in the Generic section.
            // The feature flag above is what makes that section show it.
            await ActiveScene.CreateSceneElementEntity(new Entity("Box"), RmpAssetType.Prop);
            Connect(Stubs.DeviceService.SimulatedDeviceKind.Suit, "Suit A"); // a device is listed under live inputs only
            Sections[SceneElementType.Clip].RaiseOnAddButtonPressed();
            // The plus makes the folder asynchronously, so the test polls until its row is present
            // and in rename state.
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).SingleOrDefault()?.IsBeingRenamed == true);
            var folderRow = Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Single();

            TypeName(folderRow, "Day 2");
            // The folder's rename lands a few frames later, so the test waits for the row before
            // it checks the scene's folder list.
            await Until(() => folderRow.displayName == "Day 2");
            Assert.Equal("Day 2", ActiveScene.ClipFolders.Single().name);

            var boxRow = Rows<SceneOutlinerGenericEntityEntry>(SceneElementType.Generic).Single();
            Choose(boxRow, "Rename");
            TypeName(boxRow, "Crate");
            // The renamed entity is found among the scene's root entities by its Generic element
            // type, not by its old name.
            Assert.Equal("Crate", ActiveScene.world.RootEntities.Single(e => e.GetSceneElementType() == SceneElementType.Generic).name);
            Assert.Equal("Crate", boxRow.displayName);
        }
    }
}

/*
 * Tests drag and drop of a take in the clip section. A drop on nothing leaves the take at the
 * root, a drop on a folder row's receiver moves it into the folder, and a drop on the root clip
 * logic's receiver takes it back out. Membership is checked on the scene with IsInFolder and on
 * the rows the folder shows, waiting on the folder's clip count after each move.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.Instancers;
using GarmeDor.models.assets;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerDragDropTests : OutlinerTestBase
    {
        [Fact]
        public async Task Dragging_a_take_onto_a_folder_moves_it_inside_and_onto_the_clips_drop_zone_takes_it_out_but_a_drop_elsewhere_moves_nothing()
        {
            await OpenScene();
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            Sections[SceneElementType.Clip].RaiseOnAddButtonPressed();
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).SingleOrDefault()?.IsBeingRenamed == true); // the new folder is set up
            var folderRow = Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Single();
            // This is the clip section's root drop zone, fetched from SceneOutlinerRootClipLogic
            // by field name.
            var dropZone = Scene.Get<DragAndDropReceiverUI>(Sections[SceneElementType.Clip].GetComponentInChildren<SceneOutlinerRootClipLogic>(true), "dragAndDropReceiver");

            // Passing null as the target drops the take on no receiver, so it must stay outside
            // any folder.
            Drag(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single(), null);
            Assert.False(ActiveScene.IsInFolder(take, out _));

            Drag(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single(), Scene.Get<DragAndDropReceiverUI>(folderRow, "dragAndDropReceiver"));
            await Until(() => folderRow.FolderClipsCount == "1");
            Assert.True(ActiveScene.IsInFolder(take, out _));
            Assert.Equal(new[] { "Take 1" }, folderRow.GetComponentsInChildren<SceneOutlinerClipEntry>().Select(r => r.displayName));

            Drag(folderRow.GetComponentsInChildren<SceneOutlinerClipEntry>().Single(), dropZone);
            await Until(() => folderRow.FolderClipsCount == "0");
            Assert.False(ActiveScene.IsInFolder(take, out _));
            // With the folder empty again, its expand button shows no text.
            Assert.Equal("", folderRow.ExpandButtonText);
        }
    }
}

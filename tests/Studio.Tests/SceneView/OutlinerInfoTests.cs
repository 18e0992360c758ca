/*
 * Checks that clicking a row in the scene outliner fills the selection details panel with who made
 * the item and when. The test clicks an actor row and then a clip folder row, waiting each time
 * for the panel text to include "by You". The shared helpers in OutlinerTestBase build the
 * outliner, and they click rows and poll frames.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using GarmeDor.models.assets;
using Studio2.Scripts.UI.MouseBehaviours;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerInfoTests : OutlinerTestBase
    {
        [Fact]
        public async Task A_clicked_actor_or_folder_row_shows_who_made_it_and_when_in_the_selection_details()
        {
            await OpenScene();
            // The details panel is built with its "_sections" field set to an empty list before it
            // runs, so it starts with no sections.
            var details = View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new System.Collections.Generic.List<SceneSelectionDetailsPanelSection>()));
            await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Click(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single().GetComponentInChildren<DoubleClickUIBehaviour>());
            // The info text arrives some frames after the click. Until gives up after about five
            // seconds without failing, so the asserts after it are what report a missing text.
            await Until(() => details.SelectedObjectInfoText.Contains("by You"));
            Assert.Contains("Created <b>", details.SelectedObjectInfoText);
            Assert.Contains("by You", details.SelectedObjectInfoText);

            // The clips section's plus button makes a folder that opens in rename state. The wait
            // ends once that single folder row exists and is being renamed.
            Sections[SceneElementType.Clip].RaiseOnAddButtonPressed();
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).SingleOrDefault()?.IsBeingRenamed == true);
            // The actor stays selected from the first half until this call, so the folder click
            // starts from an empty selection.
            Presenter.ClearSceneItemSelection();
            Click(Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Single().GetComponentInChildren<DoubleClickUIBehaviour>());
            await Until(() => details.SelectedObjectInfoText.Contains("by You"));
            // The folder was just made and holds no clips, so its count reads 0.
            Assert.Contains("Clips in folder: <b>0</b>", details.SelectedObjectInfoText);
            Assert.Contains("by You", details.SelectedObjectInfoText);
        }
    }
}

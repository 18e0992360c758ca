/*
 * Covers the take rows of the outliner. The tests open a recorded take in clip view by
 * double-clicking it and return to the live scene from its menu. They add a take to the export
 * list and watch it become unexportable once its actor is deleted, and they move a take's motion
 * to another actor. Each test records a take for a default Person asset and works on the single
 * clip row. The row's value is cast to UIClip to read the clip-side state the row presents.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Animation;
using GarmeDor.models.assets;
using Studio2.Scripts.UI.MouseBehaviours;
using StudioRuntimes.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class ClipOutlinerTests : OutlinerTestBase
    {
        [Fact]
        public async Task Double_clicking_a_take_opens_it_in_clip_view_and_its_menu_returns_to_the_live_scene()
        {
            await OpenScene();
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            var row = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();
            // This holds the last ActiveMotion reported by onActiveMotionChanged, for the
            // SetActiveMotion check below.
            AnimationClip motion = null;
            Presenter.onActiveMotionChanged += (_, args) => motion = args.ActiveMotion;

            // Two clicks on the row's DoubleClickUIBehaviour make the double click. The player
            // loop then runs for a batch of frames before the clip view state is checked.
            Click(row.GetComponentInChildren<DoubleClickUIBehaviour>());
            Click(row.GetComponentInChildren<DoubleClickUIBehaviour>());
            PlayerLoop.RunFrames(60);
            Assert.Same(take, Presenter.ActiveClip);
            Assert.Same(take.GetFirstValidClip(), Presenter.ActiveMotion);
            Assert.True(StudioUIManager.uiContextManager.IsInClipIsolationMode.Value);
            Assert.True(((UIClip)row.value).IsActiveClip);
            // In clip isolation mode the live input section is hidden, and it must become visible
            // again once the live scene is restored.
            Assert.False(Sections[SceneElementType.LiveInput].IsVisible);

            // Making the take's last clip the active motion must be reported through the event,
            // not only stored on the presenter.
            Presenter.SetActiveMotion(take.GetClips().Last());
            Assert.Same(take.GetClips().Last(), motion);

            Choose(row, "Return to live scene");
            Assert.Null(Presenter.ActiveClip);
            Assert.False(StudioUIManager.uiContextManager.IsInClipIsolationMode.Value);
            Assert.True(Sections[SceneElementType.LiveInput].IsVisible);
        }
    
        [Fact]
        public async Task A_take_added_to_the_export_list_from_its_menu_is_listed_and_warns_once_its_actor_is_gone()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            await RecordTake(actor);
            var row = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();
            var clip = (UIClip)row.value;

            Choose(row, "Add to export list");
            Assert.Equal(new[] { clip }, Presenter.ClipsToExport);
            Assert.True(clip.CanExport);

            await ActiveScene.DeleteSceneElement(actor);
            // The export reason is read after one player-loop tick following the deletion, and it
            // names the missing actors and characters.
            PlayerLoop.Tick();
            Assert.Equal("The clip's actors and characters are no longer in the scene.", clip.CannotExportReason);

            Choose(row, "Remove from export list");
            Assert.Empty(Presenter.ClipsToExport);
        }
    
        [Fact]
        public async Task Setting_a_takes_target_actor_from_its_menu_moves_its_motion_to_the_other_actor()
        {
            await OpenScene();
            var ada = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            ActiveScene.RenameEntity(ada, "Ada");
            var bo = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            ActiveScene.RenameEntity(bo, "Bo");
            var take = await RecordTake(ada);
            var row = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();
            var motion = ((UIClip)row.value).ClipMotions.Single();
            Assert.Equal("Ada", motion.TargetActor.Name);

            // Choosing the current target, shown with its suffix, leaves the target unchanged.
            // Choosing Bo then updates both the take's main target entity and the row's motion.
            Choose(row, "Set target actor", "Ada (current target)");
            Assert.Equal("Ada", motion.TargetActor.Name);
            Choose(row, "Set target actor", "Bo");
            Assert.True(take.GetFirstValidClip().TryGetMainTargetEntity(out var target));
            Assert.Same(bo, target);
            Assert.Equal("Bo", motion.TargetActor.Name);
        }
    }
}

/*
 * Drives the scene outliner through the scene and the presenter. The tests cover listing actors
 * across a close and reopen, following renames, visibility changes and deletes, and selecting and
 * renaming a row. They also cover section folding across scenes, deleting with confirmation, clip
 * folders and syncing. Most steps change the scene, then tick a frame or poll with Until, then
 * read the rows. Rows returns only entries with a value, so recycled empty prefab copies never
 * count.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using GarmeDor.models.assets;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities.Animation;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper.Enums;
using Studio2.Scripts.UI.MouseBehaviours;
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
            // The outliner picks up the new actor only after a frame runs.
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(new[] { actor.name }, Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Select(r => r.displayName));

            var (team, project, scene) = (ActiveScene.teamId, ActiveScene.projectId, ActiveScene.sceneId);
            // Unloading the scene removes its rows, and the tick lets the outliner apply that.
            Runtime.UnloadScene(scene);
            UnityEngine.PlayerLoop.Tick();
            Assert.Empty(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor));

            // The same team, project and scene ids open the scene again, and its actor comes back
            // as the only row.
            ActiveScene = await Runtime.OpenScene(team, project, scene, null, false, false);
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal(new[] { actor.name }, Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Select(r => r.displayName));
        }

        [Fact]
        public async Task Renames_visibility_changes_and_removals_in_the_scene_show_in_the_outliner()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            ActiveScene.RenameEntity(actor, "Ada");
            // Hiding the actor makes its row show the visibility icon.
            ActiveScene.ChangeEntityVisibilityState(actor.GetComponent<AnimatableComponent>(), EntityVisibilityState.HIDE);
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal("Ada", row.displayName);
            Assert.True(row.ShowVisibilityIcon);

            await ActiveScene.DeleteSceneElement(actor);
            UnityEngine.PlayerLoop.Tick();
            Assert.Empty(Rows<SceneOutlinerActorEntry>(SceneElementType.Actor));
        }

        [Fact]
        public async Task Clicking_an_actor_row_selects_it_outlines_it_in_3d_and_gives_it_transform_handles()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            // A click on the row's double-click behaviour selects the row in the presenter and
            // outlines the actor in the 3D view.
            Click(row.GetComponentInChildren<DoubleClickUIBehaviour>());
            Assert.True(row.isSelected);
            Assert.Same(row.value, Presenter.SelectedSceneItem);
            Assert.True(EntityVisualizer.Instance.FindVisualizedEntity(actor).IsOutlineVisible());
            // The transform handles of the selected item point at the actor's own entity and are
            // available.
            Assert.Same(actor, ((UIActor)row.value).Transform.Position.Entity);
            Assert.True(((UIActor)row.value).Transform.Position.IsAvailable);

            // Clearing the selection in the presenter deselects the row and removes the 3D
            // outline, both with no extra tick.
            Presenter.ClearSceneItemSelection();
            Assert.False(row.isSelected);
            Assert.False(EntityVisualizer.Instance.FindVisualizedEntity(actor).IsOutlineVisible());
        }

        [Fact]
        public async Task Typing_a_new_name_into_a_selected_actor_row_renames_the_actor()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            // Rename starts from the scene item rather than the context menu, and the row follows
            // it.
            row.value.RaiseOnStartRenameRequested();
            Assert.True(row.IsBeingRenamed);
            // RequestRename is the call the rename field's end of edit reaches, here made directly
            // with the new name.
            row.RequestRename("Ada");
            UnityEngine.PlayerLoop.Tick();
            Assert.Equal("Ada", actor.name);
            Assert.Equal("Ada", row.displayName);
        }
    
        [Fact]
        public async Task A_folded_section_stays_folded_in_the_next_scene_counts_new_entries_and_the_outliner_hides_while_recording()
        {
            await OpenScene();
            var actors = Sections[SceneElementType.Actor];
            // The actors section is folded before the actor arrives, so the actor counts as a new
            // entry on the folded header.
            actors.ToggleExpanded();
            await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            // A folded section shows a label with the number of entries added since folding, here
            // 1.
            Assert.True(actors.ShowLabelForNewNumberOfEntries);
            Assert.Equal("1", actors.NumberOfEntriesString);

            // Reopen closes and reopens the scene from its local copy. The folded state of the
            // actors section carries over, while the clips section, never folded, stays open.
            await Reopen();
            Assert.False(actors.IsExpanded);
            Assert.True(Sections[SceneElementType.Clip].IsExpanded);

            // The outliner panel hides as soon as the UI context reports recording.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            Assert.False(Outliner.ShowPanel);
        }
    
        [Fact]
        public async Task Removing_an_actor_by_the_delete_key_or_its_menu_asks_first_and_cancel_keeps_it()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            UnityEngine.PlayerLoop.Tick();
            var row = Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Single();

            Click(row.GetComponentInChildren<DoubleClickUIBehaviour>());
            // Delete on a selected actor opens a confirmation that names the actor. Cancelling
            // leaves the actor in the scene.
            Press(UnityEngine.InputSystem.Key.Delete);
            Assert.True(Confirmation.IsVisible);
            Assert.Equal("Delete actor", Confirmation.Title);
            Assert.Contains($"delete the actor <b>{actor.name}</b>", Confirmation.Description);
            Confirmation.OnCancel();
            Assert.Contains(actor, ActiveScene.world.RootEntities);

            // The menu's "Remove from scene" asks the same confirmation. Confirming deletes
            // asynchronously, so the test polls until the row is gone.
            Choose(row, "Remove from scene");
            Confirmation.OnConfirm();
            await Until(() => Rows<SceneOutlinerActorEntry>(SceneElementType.Actor).Length == 0);
            Assert.DoesNotContain(actor, ActiveScene.world.RootEntities);
        }
    
        [Fact]
        public async Task The_clips_plus_makes_a_folder_in_rename_state_and_a_clip_moved_there_from_its_menu_shows_inside_it()
        {
            await OpenScene();
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            var clipRow = Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single();

            Sections[SceneElementType.Clip].RaiseOnAddButtonPressed();
            // The plus makes the folder asynchronously. The wait ends once the single folder row
            // is present and in rename state.
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).SingleOrDefault()?.IsBeingRenamed == true);
            var folderRow = Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Single();
            Assert.True(folderRow.IsBeingRenamed);
            // A folder with no clips shows no expand or collapse text.
            Assert.Equal("", folderRow.ExpandButtonText);

            // The submenu path picks "New folder", the folder the plus made, which has not been
            // renamed.
            Choose(clipRow, "Move to folder", "New folder");
            // FolderClipsCount is a string, so the wait compares against "1".
            await Until(() => folderRow.FolderClipsCount == "1");
            Assert.True(ActiveScene.IsInFolder(take, out _));
            Assert.Equal("Collapse", folderRow.ExpandButtonText);
            Assert.Equal(new[] { "Take 1" }, folderRow.GetComponentsInChildren<SceneOutlinerClipEntry>().Select(r => r.displayName));
            // After the move, no clip row sits directly under the clips section. The take's row
            // now sits inside the folder row.
            Assert.DoesNotContain(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip), r => r.transform.parent == Sections[SceneElementType.Clip].transform);

            // Toggling a folder that has clips switches its button text from "Collapse" to
            // "Expand".
            folderRow.ToggleIsExpanded();
            Assert.Equal("Expand", folderRow.ExpandButtonText);
        }
    
        [Fact]
        public async Task The_sync_button_uploads_the_open_scene_as_it_is_now()
        {
            await OpenScene();
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            ActiveScene.RenameEntity(actor, "Ada");
            var synced = new TaskCompletionSource<bool>();
            // The handler is added before the button is pressed, so a sync that finishes quickly
            // still sets the result.
            Runtime.sceneSyncing.onSyncingCompleted += (_, args) => synced.TrySetResult(args.success);

            Sections[SceneElementType.Clip].RaiseOnSyncSceneButtonPressed();
            // The sync must report success within ten seconds, or WaitAsync throws and the test
            // fails.
            Assert.True(await synced.Task.WaitAsync(System.TimeSpan.FromSeconds(10)));
            // Downloading the scene back from the server proves the upload held the rename made
            // after the scene opened.
            var uploaded = await Runtime.sceneSyncing.Download(ActiveScene.teamId, ActiveScene.projectId, ActiveScene.sceneId);
            Assert.Equal("Ada", uploaded.RootEntities.Single(e => e.guid == actor.guid).name);
        }
    }
}

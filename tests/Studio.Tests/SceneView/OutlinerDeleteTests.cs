/*
 * Covers deletion from the outliner: clip folders with and without content, removing a component
 * through the entity details panel, and the Delete key on a selected CoilPro row. BeforeSceneOpens
 * wires the coil prefabs through CoilProOutlinerTests. It also builds the details panel with
 * nested prefab sources for component entries and their property rows. Where a confirmation
 * appears, the test cancels first and then confirms, checking both that cancel keeps the item and
 * that confirm removes it.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Components.Animation;
using GarmeDor.models.assets;
using Studio2.Scripts.DetailsView.UI;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerDeleteTests : OutlinerTestBase
    {
        EntityDetailsPanel details;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<UnityEngine.MeshRenderer>());
            details = View.Create<EntityDetailsPanel>(p => Scene.Set(p.GetComponentInChildren<SceneRightDetailsPanelManager>(true), "prefabSource", View.Prefab<DetailsEntityComponentViewEntry>(
                e => Scene.Set(e.GetComponentInChildren<Studio2.Scripts.Views.DetailsView.StudioComponentManager>(true), "prefabSource", View.Prefab<StudioComponentPropertyEntry>().gameObject)).gameObject));
        }

        /// <summary>
        /// Creates a folder through the Clip section's add button and waits until the newest folder
        /// row is in rename mode. The last row is returned rather than a single one.
        /// </summary>
        async Task<SceneOutlinerClipFolderEntry> NewFolder()
        {
            Sections[SceneElementType.Clip].RaiseOnAddButtonPressed();
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).LastOrDefault()?.IsBeingRenamed == true);
            return Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Last();
        }

        [Fact]
        public async Task Deleting_a_folder_with_a_take_asks_first_keeps_it_on_cancel_and_deleting_the_folder_only_puts_the_take_back_at_the_root()
        {
            await OpenScene();
            var take = await RecordTake(await ActiveScene.CreateDefaultAsset(RmpAssetType.Person));
            var folderRow = await NewFolder();
            // The take is moved into the folder labelled New folder. Once the folder counts one
            // clip, the root clip section is empty.
            Choose(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Single(), "Move to folder", "New folder");
            await Until(() => folderRow.FolderClipsCount == "1");
            Assert.Empty(Rows<SceneOutlinerClipEntry>(SceneElementType.Clip));

            Choose(folderRow, "Delete folder and content");
            Assert.Equal("Delete folder?", Confirmation.Title);
            // Deleting a non-empty folder together with its content asks first and names the clip
            // count, and cancelling leaves the folder in the scene.
            Assert.Contains("This will also delete <b>1 clip</b>", Confirmation.Description);
            Confirmation.OnCancel();
            Assert.Single(ActiveScene.ClipFolders);

            Choose(folderRow, "Delete folder only");
            Assert.Contains("Folder contents will remain in the scene.", Confirmation.Description);
            // Deleting the folder only keeps the take in the scene's clips and lists it again in
            // the clips section.
            Confirmation.OnConfirm();
            await Until(() => Rows<SceneOutlinerClipFolderEntry>(SceneElementType.ClipFolder).Length == 0);
            Assert.Empty(ActiveScene.ClipFolders);
            Assert.Contains(take, ActiveScene.world.animation.sceneAnimationClips);
            Assert.Equal(new[] { "Take 1" }, Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Select(r => r.displayName)); // back in the clips section
        }

        [Fact]
        public async Task An_empty_folder_goes_without_asking_and_a_components_remove_button_asks_before_removing_it_from_the_selected_entity()
        {
            await OpenScene();
            // An empty folder is deleted with no confirmation shown.
            Choose(await NewFolder(), "Delete folder");
            Assert.False(Confirmation.IsVisible);
            await Until(() => ActiveScene.ClipFolders.Count == 0);
            Assert.Empty(ActiveScene.ClipFolders);

            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            Presenter.SelectSceneItem(actor);
            UnityEngine.PlayerLoop.Tick();
            // Looks up the AnimatableComponent entry afresh on each call, returning null once that
            // component is gone.
            DetailsEntityComponentViewEntry Row() => details.GetComponentsInChildren<DetailsEntityComponentViewEntry>().SingleOrDefault(r => r.value is AnimatableComponent);
            // Removing the component asks first, and cancelling keeps it on the actor.
            Row().RemoveComponentFromEntity();
            Assert.Equal("Delete component?", Confirmation.Title);
            Confirmation.OnCancel();
            Assert.NotNull(actor.GetComponent<AnimatableComponent>());

            Row().RemoveComponentFromEntity();
            Confirmation.OnConfirm();
            await Until(() => Row() == null);
            Assert.Null(actor.GetComponent<AnimatableComponent>());
            Assert.Null(Row());
        }

        [Fact]
        public async Task The_delete_key_on_a_selected_coil_pro_tells_the_user_it_cannot_be_removed_and_keeps_it()
        {
            await OpenScene();
            Connect(Stubs.DeviceService.SimulatedDeviceKind.CoilPro, "Coil A");
            // One click on the CoilPro row is made before Delete is pressed.
            Click(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single().GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());

            Press(UnityEngine.InputSystem.Key.Delete);
            // The refusal arrives as a notification, not a confirmation. It is found by the start
            // of its message and then removed from the notification system.
            var told = Entities.Persistence.Notifications.NotificationSystem.notifications.Single(n => n.Message.StartsWith("It's currently not possible to remove Coil Pro"));
            Entities.Persistence.Notifications.NotificationSystem.RemoveNotification(told);
            Assert.False(Confirmation.IsVisible);
            Assert.Single(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro));
        }
    }
}

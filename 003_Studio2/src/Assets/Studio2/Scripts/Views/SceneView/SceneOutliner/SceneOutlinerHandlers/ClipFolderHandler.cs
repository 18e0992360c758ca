/*
 * Keeps outliner folder items in step with the scene's folders. Each created item subscribes to
 * its folder's name-change event, so the new name is pushed into the item, and removal drops that
 * subscription. Folder ids arrive as strings and are parsed into Guids for the base handler's
 * lookups. A clip dropped on a folder item, or on null for no folder, is moved through the active
 * scene. The move is then tracked, and any failure is wrapped in an error-code exception.
 */
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.Utilities;
using Serilog;
using System;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ClipFolderHandler : BaseSceneElementHandler<StudioFolder, UIClipFolder>
    {
        public ClipFolderHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
        }

        public override UIClipFolder CreateSceneItem(StudioFolder sceneElement)
        {
            var uiClipFolder = base.CreateSceneItem(sceneElement);
            // Paired with the unsubscribe in RemoveSceneItem; without that pairing a removed
            // folder would keep calling into this handler.
            sceneElement.onFolderNameChanged += Folder_onFolderNameChanged;
            return uiClipFolder;
        }

        protected override UIClipFolder SceneItemConstructor(StudioFolder sceneElement)
        {
            return new UIClipFolder(sceneElement, DragAndDropReceived);
        }

        public override void RemoveSceneItem(UIClipFolder item)
        {
            // The folder is looked up before the base removal runs, while the item can still be
            // resolved to it.
            GetSceneElement(item).onFolderNameChanged -= Folder_onFolderNameChanged;
            base.RemoveSceneItem(item);
        }

        public StudioFolder GetSceneElement(FolderId folderId)
        {
            return base.GetSceneElement(FolderIdToGuid(folderId));
        }

        public UIClipFolder GetSceneItem(FolderId folderId)
        {
            return base.GetSceneItem(FolderIdToGuid(folderId));
        }

        private Guid FolderIdToGuid(FolderId folderId)
        {
            // Guid.Parse throws FormatException for a value that is not a Guid string and
            // ArgumentNullException for null.
            return Guid.Parse(folderId.Value);
        }

        public override void RenameSceneElement(RenameEntryArgs renameArgs)
        {
            // The item's label is not set here; it changes when the folder raises
            // onFolderNameChanged, which Folder_onFolderNameChanged handles.
            ActiveScene.RenameFolder(renameArgs.NewName, GetSceneElement(renameArgs.Entry.Guid));
        }

        private void Folder_onFolderNameChanged(object sender, string e)
        {
            // The sender is cast with as, so a sender that is not a StudioFolder reaches
            // GetSceneItem as null.
            GetSceneItem(sender as StudioFolder).SetName(e);
        }

        public async Task DragAndDropReceived(DragAndDropOperationEventArgs dragAndDropArgs, UIClipFolder folderThatReceived)
        {
            try
            {
                // A null receiving item means the clip goes to no folder, and null is passed on as
                // the target.
                var targetFolder = folderThatReceived == null ? null : GetSceneElement(folderThatReceived);
                var clipToMove = dragAndDropArgs.sender.ClipPlayerToSend;

                // Read before the move so that tracking reports where the clip started; reading it
                // afterwards would reflect the new location.
                var isInFolder = ActiveScene.IsInFolder(clipToMove, out _);

                // Tracking below runs only if this await completes without throwing.
                await ActiveScene.UpdateAssetToFolder(clipToMove, targetFolder);

                StudioRuntimeUnity.mixPanelTrackingManager.TrackClipFolderMoved(isInFolder, true);
            }
            catch (Exception e)
            {
                // Any exception from the block, including lookups and tracking, is rethrown under
                // MOVE_CLIP_TO_FOLDER_FAILED with the original kept as the inner exception.
                throw new ErrorCodeException(ErrorCode.MOVE_CLIP_TO_FOLDER_FAILED, e);
            }
        }

        protected override ContextMenuBuilderBase GetContextMenuBuilder(UIClipFolder item)
        {
            return new FolderContextMenuBuilder(item, GetSceneElement(item), ActiveScene);
        }
    }
}

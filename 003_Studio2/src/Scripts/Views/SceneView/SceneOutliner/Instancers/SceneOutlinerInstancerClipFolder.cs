/*
 * Outliner section whose rows are clip folders, each holding nested clip rows. It pushes
 * selection, the active clip and export-panel state down into every folder row. It also re-raises
 * clip selections and rename requests that come from inside those folders. Folder rows are drop
 * receivers. A folder flagged to start in rename state opens its rename field on the main thread
 * after creation.
 */
using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView.Entries;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerClipFolder : SceneOutlinerInstancer, ISceneOutlinerParentInstancer,
        ISceneOutlinerClipsInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.ClipFolder;

        private bool _isExportPanelOpen;

        public void SetHasClipsOrFolders(bool hasClipsOrFolders)
        {
            // Do nothing because the folder has clips inside and the entry does not need to check if its empty to show it
        }

        public void SelectChildItem(ISceneOutlinerItem entryValue)
        {
            // Each folder row receives the item and decides for itself whether it holds a matching
            // child.
            foreach (SceneOutlinerClipFolderEntry entry in entries.Cast<SceneOutlinerClipFolderEntry>())
            {
                entry.SelectChildItem(entryValue);
            }
        }

        public void DeselectChildItem(ISceneOutlinerItem entryValue)
        {
            foreach (SceneOutlinerClipFolderEntry entry in entries.Cast<SceneOutlinerClipFolderEntry>())
            {
                entry.DeselectChildItem(entryValue);
            }
        }

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            var castedEntry = (SceneOutlinerClipFolderEntry)entry;

            // A clip selected inside a folder surfaces as an entry selection of this section.
            castedEntry.onClipEntrySelected += EntryCast_onClipEntrySelected;
            castedEntry.onRenameRequested += EntryCast_onRenameRequested;
            castedEntry.SetIsExportPanelOpen(_isExportPanelOpen);
            entry.SetupDragAndDropReceiver();

            // Assumes each folder row's value is a UIClipFolder.
            if ( ((UIClipFolder)castedEntry.value).ShouldBeInRenameStateOnCreation)
            {
                // The rename is deferred to the main thread and queued under a fixed key.
                AsyncThread.RunUniqueActionOnMainThread("clipFolder-start-in-rename",
                    () => { entry.StartRename(); });
            }
        }

        protected override void OnEntryToBeDestroyed(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            ((SceneOutlinerClipFolderEntry)entry).onClipEntrySelected -= EntryCast_onClipEntrySelected;
            ((SceneOutlinerClipFolderEntry)entry).onRenameRequested -= EntryCast_onRenameRequested;
        }

        private void EntryCast_onRenameRequested(object sender, RenameEntryArgs e)
        {
            // Only senders that are not rows of this section, such as clips inside a folder, are
            // forwarded here. Their original sender is kept.
            if (entries.Contains(sender as SceneOutlinerEntry) == false)
            {
                Entry_onRenameRequested(sender, e);
            }
        }

        private void EntryCast_onClipEntrySelected(object sender, SceneOutlinerEntry e)
        {
            RaiseOnEntrySelected(e);
        }


        public override void SetActiveClip(UIClip activeClip)
        {
            // The base stores the clip and refilters first, then each folder row receives the same
            // clip.
            base.SetActiveClip(activeClip);
            foreach (SceneOutlinerClipFolderEntry entry in entries.Cast<SceneOutlinerClipFolderEntry>())
            {
                entry.SetActiveClip(activeClip);
            }
        }

        public void SetIsExportPanelOpen(bool isExportOpen)
        {
            // Stored so folder rows created later get the same state.
            _isExportPanelOpen = isExportOpen;
            foreach (SceneOutlinerClipFolderEntry entry in entries)
            {
                entry.SetIsExportPanelOpen(_isExportPanelOpen);
            }
        }
    }
}

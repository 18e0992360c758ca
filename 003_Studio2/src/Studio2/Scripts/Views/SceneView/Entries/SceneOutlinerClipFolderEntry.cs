/*
 * Shows a UIClipFolder as an expandable outliner row whose child clip rows are built by a nested
 * SceneOutlinerInstancerClip. At start it subscribes to the folder's item list and to the
 * instancer's rename, select, context-menu and double-click events, and forwards each one, so the
 * outer outliner can treat child rows like its own. OnEntryDestroyed removes the same handlers.
 * Adding or removing a clip runs UpdateHasChildren, which expands a folder that holds clips and
 * collapses an empty one. Clips dropped onto the row go to the folder's callback, and any failure
 * is shown in an error popup.
 */
using System;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerClipFolderEntry : SceneOutlinerEntry
    {
        /// <summary>
        /// Raised with the child row that the nested instancer reports as selected, so selection
        /// inside a folder reaches the outliner.
        /// </summary>
        public event EventHandler<SceneOutlinerEntry> onClipEntrySelected;

        public readonly LinkedEventList<ISceneOutlinerItem> Clips = new LinkedEventList<ISceneOutlinerItem>();

        /// <summary>
        /// Builds and holds the child clip rows. OnEntryStart uses it without a null check, so it
        /// has to be assigned on the component.
        /// </summary>
        [SerializeField] private   SceneOutlinerInstancerClip _folderClipsInstancer;
        private                    UIClipFolder               _valueCast  => value as UIClipFolder;
        public                     bool                       IsExpanded  { get; private set; }
        public                     bool                       HasChildren => _valueCast.HasClipsInFolder;
        public                     string                     Name        => value.Name;
        public                     string                     ExpandButtonText
        {
            get
            {
                // A folder with no clips gets empty text, so no expand or collapse label shows.
                if (!HasChildren)
                    return string.Empty;

                return IsExpanded ? "Collapse" : "Expand";
            }
        }
        public                     string                     FolderClipsCount => _valueCast.FolderItems.Count.ToString();
        public                     Sprite                     FolderIcon       => value.Icon;
        public                     bool                       IsExportPanelOpen { get; private set; }

        //Initialize Folder
        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            _valueCast.FolderItems.onItemAdded += Folder_onItemAdded;
            _valueCast.FolderItems.onItemRemoved += Folder_onItemRemoved;

            // The nested instancer builds one row for each item in this folder.
            _folderClipsInstancer.InitializeAsFolder(_valueCast);
            _folderClipsInstancer.onRenameEntry += ClipsInstancer_onRenameEntry;
            _folderClipsInstancer.onEntrySelected += ClipsInstancer_onEntrySelected;
            _folderClipsInstancer.onRequestContextMenu += ClipsInstancer_onRequestContextMenu;
            _folderClipsInstancer.onEntryDoubleClicked += ClipsInstancer_onEntryDoubleClicked;

            dragAndDropReceiver.onDragAndDropOperationReceived += DragAndDropReceiver_onDragAndDropOperationReceivedAsync;

            // IsExpanded is still false here. UpdateHasChildren then expands the folder if it
            // already holds clips.
            _folderClipsInstancer.SetIsExpanded(IsExpanded);
            UpdateHasChildren();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            _valueCast.FolderItems.onItemAdded -= Folder_onItemAdded;
            _valueCast.FolderItems.onItemRemoved -= Folder_onItemRemoved;
            _folderClipsInstancer.onRenameEntry -= ClipsInstancer_onRenameEntry;
            _folderClipsInstancer.onEntrySelected -= ClipsInstancer_onEntrySelected;
            _folderClipsInstancer.onRequestContextMenu -= ClipsInstancer_onRequestContextMenu;
            _folderClipsInstancer.onEntryDoubleClicked -= ClipsInstancer_onEntryDoubleClicked;
            dragAndDropReceiver.onDragAndDropOperationReceived -= DragAndDropReceiver_onDragAndDropOperationReceivedAsync;
        }

        public override void SetEntryParameters()
        {
            canBeRenamed = true;
            canBeSelected = true;
            IsDragAndDropSender = false;
            IsDragAndDropReceiver = true;
            HasContextMenu = true;
            CanHaveChildren = true;
            entryCanBeDoubleClicked = true;
        }

        protected override void DoubleClickUIBehaviour_onDoubleClick(object sender, PointerEventData eventData)
        {
            // A double-click toggles expansion only when the folder has clips; the base
            // double-click behaviour is not called.
            if (HasChildren)
                ToggleIsExpanded();
        }

        private void ClipsInstancer_onEntrySelected(object sender, SceneOutlinerEntry e)
        {
            onClipEntrySelected?.Invoke(sender, e);
        }

        private void ClipsInstancer_onRenameEntry(object sender, RenameEntryArgs e)
        {
            RaiseOnRenameRequested(sender, e);
        }

        private void Folder_onItemAdded(object sender, ISceneOutlinerItem e)
        {
            UpdateHasChildren();
        }

        private void Folder_onItemRemoved(object sender, ISceneOutlinerItem e)
        {
            UpdateHasChildren();
        }
        
        /// <summary>
        /// This handler is async void because it is an event handler. Exceptions are caught here,
        /// since nothing awaits this method to receive them.
        /// </summary>
        private async void DragAndDropReceiver_onDragAndDropOperationReceivedAsync(object sender, DragAndDropOperationEventArgs e)
        {
            try
            {
                await _valueCast.DragAndDropReceivedCallback(e, _valueCast);
            }
            catch (ErrorCodeException errorCodeException)
            {
                // ErrorCodeException is caught first so its own code is shown. Any other failure
                // is reported as DRAG_AND_DROP_FAILED.
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception exception)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, exception, transform);
            }
        }

        private void ClipsInstancer_onRequestContextMenu(object sender, ISceneOutlinerItem e)
        {
            RequestExplicitValueContextMenu(e);
        }

        private void ClipsInstancer_onEntryDoubleClicked(object sender, ISceneOutlinerItem e)
        {
            RequestExplicitDoubleClick(e);
        }

        public override void SetupDragAndDropReceiver()
        {
            base.SetupDragAndDropReceiver();
            dragAndDropReceiver.Initialize();
        }

        public void SetIsExportPanelOpen(bool isExportPanelOpen)
        {
            IsExportPanelOpen = isExportPanelOpen;
            // Passed on to the child rows so their export toggles appear or hide along with the
            // panel.
            _folderClipsInstancer.SetIsExportPanelOpen(isExportPanelOpen);
            RaiseOnValueChanged();
        }

        private void SetIsExpanded(bool isExpanded)
        {
            // An empty folder can never be expanded. For example, SetIsExpanded(true) with 0 clips
            // still leaves IsExpanded false.
            IsExpanded = HasChildren && isExpanded;
            _folderClipsInstancer.SetIsExpanded(IsExpanded);
            RaiseOnValueChanged();
        }

        public void SelectChildItem(ISceneOutlinerItem entryValue)
        {
            _folderClipsInstancer.SelectOutlinerItem(entryValue);
        }

        public void DeselectChildItem(ISceneOutlinerItem entryValue)
        {
            _folderClipsInstancer.DeselectOutlinerItem(entryValue);
        }

        private void UpdateHasChildren()
        {
            // Expansion is reset to match whether clips exist. Adding a clip to a folder the user
            // collapsed therefore expands it again, and removing the last clip collapses it.
            SetIsExpanded(HasChildren);
            RaiseOnValueChanged();
        }

        public void ToggleIsExpanded()
        {
            SetIsExpanded(!IsExpanded);
        }

        public void SetActiveClip(UIClip activeClip)
        {
            // Forwarded to the child rows, which are the rows that show the active-clip marker.
            _folderClipsInstancer.SetActiveClip(activeClip);
        }
    }
}

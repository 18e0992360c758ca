/*
 * Outliner section for top-level clips. It adds an optional root-clip logic component that acts as
 * a drop target for the section and tracks whether any rows are visible. Every row creation or
 * destruction, and Start, refreshes that visibility flag. New rows receive the current
 * export-panel state and become drag senders. The entry count comes from the scene presenter's
 * clip handler rather than from the rows listed here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.Instancers;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerInstancerClip : SceneOutlinerInstancer, ISceneOutlinerClipsInstancer
    {
        public override StudioRuntimes.Utilities.SceneElementType SceneElementType =>
            StudioRuntimes.Utilities.SceneElementType.Clip;
        public bool ShowAddButton => IsExpanded && !IsInIsolationMode && UserCanCreate;
        /// <summary>
        /// Optional. Each use is null-checked, so without it the section simply has no root drop
        /// target.
        /// </summary>
        [UnityEngine.SerializeField] private SceneOutlinerRootClipLogic _sceneOutlinerRootClipLogic;
        public bool HasClipsOrFolders {get; private set;}
        private bool _isExportPanelOpen;

        protected override void Start()
        {
            base.Start();
            // The receiver is set up here and torn down in OnDestroy.
            if(_sceneOutlinerRootClipLogic != null)
            {
                _sceneOutlinerRootClipLogic.SetupDragAndDropReceiver();
                _sceneOutlinerRootClipLogic.SetHasVisibleEntries(HasVisibleEntries());
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_sceneOutlinerRootClipLogic != null)
            {
                _sceneOutlinerRootClipLogic.TeardownDragAndDropReceiver();                
            }
        }

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            (entry as SceneOutlinerClipEntry).SetIsExportPanelOpen(_isExportPanelOpen);
            entry.SetupDragAndDropSender();
            if(_sceneOutlinerRootClipLogic != null)
                _sceneOutlinerRootClipLogic.SetHasVisibleEntries(HasVisibleEntries());
        }
        
        protected override void OnEntryToBeDestroyed(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            if(_sceneOutlinerRootClipLogic != null)
                _sceneOutlinerRootClipLogic.SetHasVisibleEntries(HasVisibleEntries());   
        }

        public void SetHasClipsOrFolders(bool hasClipsOrFolders)
        {
            HasClipsOrFolders = hasClipsOrFolders;
            RaiseOnValueChanged();
        }

        public void SetDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback)
        {
            if (_sceneOutlinerRootClipLogic != null)
            {
                _sceneOutlinerRootClipLogic.SetDragAndDropReceiverCallback(dragAndDropReceivedCallback);
            }
        }

        public void SetIsExportPanelOpen(bool isExportOpen)
        {
            // Stored so rows created later pick up the same state in OnEntryToBeCreated.
            _isExportPanelOpen = isExportOpen;
            foreach (var entry in entries.Cast<SceneOutlinerClipEntry>())
            {
                entry.SetIsExportPanelOpen(_isExportPanelOpen);
            }
        }
        
        public override int GetEntriesCount() {
            // Counts all scene items from the clip handler, not the rows in this section, so
            // HasEntries and NumberOfEntriesString follow that total.
            return ScenePresenter.instance.ClipHandler.GetAllSceneItems().Count;
        }
    }
}

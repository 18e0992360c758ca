/*
 * Shows the scene's elements in sections, one per SceneElementType, and relays user actions on
 * them to a presenter. Awake creates the presenter, then gives each section instancer its own
 * EventList. Adding or removing items in those lists is how content reaches the instancers.
 * Instancer events are forwarded to the presenter, and Teardown removes exactly those
 * subscriptions. Selection calls go to the instancer keyed by the item's ItemType, and also to the
 * folder's instancer when the item sits in a UIClipFolder. Awake must run before any add, remove
 * or selection call, because it builds the lists these calls index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using Entities.Abstractions.Generics;
using Jalvorix.Configuration;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Utilities.UnityComponentUtilities;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerView : SerializedPropertyBase, ISceneOutlinerView
    {
        /// <summary>
        /// Factor applied to the layout group's spacing in GetSectionsLayoutGroupTotalSpacing,
        /// giving the total gap height that is subtracted before the sections share the panel
        /// height.
        /// </summary>
        private const int SECTIONS_SPACING_ELEMENTS = 2;

        /// <summary>
        /// Must contain keys for Generic and Clip, because both are indexed directly, and for every
        /// ItemType later passed to the selection or add methods; a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        [SerializeField]
        private SerializedDictionary<SceneElementType, SceneOutlinerInstancer> _entryInstancers;

        [Header("Sections")]
        [SerializeField]
        private ScrollRectWithMinMaxSize _topScrollRect;
        [SerializeField]
        private ScrollRectWithMinMaxSize _bottomScrollRect;
        [SerializeField]
        private VerticalLayoutGroup _sectionsLayoutGroup;

        [Header("Other")]
        [SerializeField]
        private SceneClipLengthInfoController _sceneClipLengthInfoController;
        [SerializeField]
        private UnityRectTransformCallbacks _unityRectTransformCallbacks;

        /// <summary>
        /// Keyed like _entryInstancers; each instancer is handed the same list instance in Awake,
        /// so clearing or adding here changes what that instancer holds.
        /// </summary>
        private readonly Dictionary<SceneElementType, EventList<ISceneOutlinerItem>> _outlinerEntries = new Dictionary<SceneElementType, EventList<ISceneOutlinerItem>>();
        
        /// <summary>
        /// Null until first needed, then cached, so later edits to the layout group's spacing are
        /// not picked up.
        /// </summary>
        private float? _sectionsLayoutGroupTotalSpacing;
        
        [ContextMenu("Studio State/Toggle Export Panel Open")]
        public void ToggleExportMode()
        {
            // Only asks the presenter for the opposite of the current state; IsExportPanelOpen
            // itself changes only when SetIsExportPanelOpen is called.
            Presenter.ExportPanelVisibilityStateChanged(!IsExportPanelOpen);
        }
        public bool IsExportPanelOpen { get; private set; }
        public ISceneOutlinerPresenter Presenter { get; private set; }
        public bool ShowPanel { get; private set; } = true;

        protected override void Awake()
        {
            base.Awake();
            // Created before any instancer subscription, since every instancer handler below calls
            // into Presenter.
            Presenter = new SceneOutlinerPresenter(this);
            // The Generic section stays hidden unless the feature flag is set; the flag defaults
            // to false.
            var showGenericEntities = SettingsManager.Current.GetValue("FeatureFlags.ShowGenericEntities", defaultValue: false);
            _entryInstancers[SceneElementType.Generic].gameObject.SetActive(showGenericEntities);
            
            _unityRectTransformCallbacks.onRectTransformDimensionsChanged += UnityRectTransformCallbacks_onRectTransformDimensionsChanged;
            
            foreach (var outlinerInstance in _entryInstancers.Values)
            {
                outlinerInstance.onRenameEntry += Instancer_onRenameEntry;
                outlinerInstance.onEntrySelected += Instancer_onEntrySelected;
                outlinerInstance.onRequestContextMenu += Instancer_onRequestContextMenu;
                outlinerInstance.onEntryDoubleClicked += Instancer_onEntryDoubleClicked;
                outlinerInstance.onFoldingChanged += Instancer_onFoldingChanged;
                outlinerInstance.onAddButtonPressed += Instancer_onAddButtonPressed;
                outlinerInstance.SyncSceneButtonPressed += Instancer_OnSyncSceneButtonPressed;
            }

            foreach (var kv in _entryInstancers)
            {
                // Note: each type must have its own list, that gets passed onto the corresponding instancer.
                _outlinerEntries[kv.Key] = new EventList<ISceneOutlinerItem>();
                // Initialize runs after the list is stored, so the instancer and this view share
                // one list per type.
                kv.Value.Initialize(_outlinerEntries[kv.Key]);
            }
        }

        /// <summary>
        /// Unsubscribes the same handlers Awake added, then lets the presenter release its own
        /// state.
        /// </summary>
        public void Teardown()
        {
            _unityRectTransformCallbacks.onRectTransformDimensionsChanged -= UnityRectTransformCallbacks_onRectTransformDimensionsChanged;
            foreach (var item in _entryInstancers.Values)
            {
                item.onRenameEntry -= Instancer_onRenameEntry;
                item.onEntrySelected -= Instancer_onEntrySelected;
                item.onRequestContextMenu -= Instancer_onRequestContextMenu;
                item.onEntryDoubleClicked -= Instancer_onEntryDoubleClicked;
                item.onFoldingChanged -= Instancer_onFoldingChanged;
                item.onAddButtonPressed -= Instancer_onAddButtonPressed;
                item.SyncSceneButtonPressed -= Instancer_OnSyncSceneButtonPressed;
            }

            Presenter.TeardownPresenter();
        }

        private void Instancer_onEntryDoubleClicked(object sender, ISceneOutlinerItem e)
        {
            Presenter.DoubleClickEntry(e);
        }

        private void Instancer_onRenameEntry(object sender, RenameEntryArgs e)
        {
            Presenter.RenameEntryRequest(e);
        }

        private void Instancer_onEntrySelected(object sender, SceneOutlinerEntry e)
        {
            // A null entry is forwarded as null rather than dereferenced.
            Presenter.SelectSceneOutlinerItem(e != null ? e.value : null);
        }

        private void Instancer_onRequestContextMenu(object sender, ISceneOutlinerItem e)
        {
            Presenter.RequestContextMenu(e);
        }

        /// <summary>
        /// The sender must be a SceneOutlinerInstancer, and its type picks the action. For example,
        /// the add button on either clip section creates a folder named "New folder", and a failure
        /// shows an error popup anchored to this view. Types without a case throw
        /// NotImplementedException.
        /// </summary>
        private async void Instancer_onAddButtonPressed(object sender, FloatingPanelHookOnRequest e)
        {
            var instancer = sender as SceneOutlinerInstancer;
            switch (instancer.SceneElementType)
            {
                case SceneElementType.Actor:
                    Presenter.RequestAddActor(e);
                    break;
                case SceneElementType.ImportedCharacter:
                    Presenter.OpenImportCharacterPanel();
                    break;
                case SceneElementType.Clip:
                case SceneElementType.ClipFolder:
                {
                    try
                    {
                        await Presenter.CreateFolder("New folder");
                    }
                    catch (Exception ex)
                    {
                        ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_CLIP_FOLDER_FAILED, ex, this.transform);
                    }
                    break;
                }
                default:
                    throw new System.NotImplementedException(instancer.SceneElementType.ToString());
            }
        }
        
        private void Instancer_OnSyncSceneButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Presenter.RequestSyncSceneAsync();
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.STUDIO_RUNTIME, ex, transform); ;
            }
        }
        
        private void Instancer_onFoldingChanged(object sender, bool e)
        {
            var instancer = sender as SceneOutlinerInstancer;
            // Stores the fold state under the section's collapsible key; UpdateOutlinerSections
            // reads it back later.
            StudioRuntimeUnity.playerPrefs.SetCollapsibleSectionState(instancer.SceneElementType.GetCollapsibleSection(), e);
        }

        private void UnityRectTransformCallbacks_onRectTransformDimensionsChanged(object sender, EventArgs e)
        {
            CalculateSectionHeights();
        }

        [ContextMenu("Calculate section heights")]
        public void CalculateSectionHeights()
        {   
            // Caps the top section at half of the height left after spacing. For example, a 600 px
            // panel with spacing 10 gives total spacing 20, so the top section's max is (600 - 20)
            // / 2 = 290.
            _topScrollRect.m_verticalMax = (transform.GetRectTransform().rect.height - GetSectionsLayoutGroupTotalSpacing()) / 2;
            _topScrollRect.ForceExecuteUpdateSize();
        }

        private float GetSectionsLayoutGroupTotalSpacing()
        {
            // Assigned only on the first call, so spacing times the factor is computed once.
            return _sectionsLayoutGroupTotalSpacing ??= _sectionsLayoutGroup.spacing * SECTIONS_SPACING_ELEMENTS;
        }

        public void SelectItem(ISceneOutlinerItem item)
        {
            if (item == null)
            {
                return;
            }

            // The item is selected in its own section first; the folder instancer is updated after
            // that.
            _entryInstancers[item.ItemType].SelectOutlinerItem(item);

            // Update folders
            if (item is ISupportsFolder supportsFolder)
            {
                if (supportsFolder.CurrentFolder is UIClipFolder folder)
                {
                    // Folder instancers must implement ISceneOutlinerParentInstancer so the child
                    // row inside the folder can be highlighted; any other instancer throws
                    // InvalidCastException.
                    if (_entryInstancers[folder.ItemType] is not ISceneOutlinerParentInstancer instancer)
                    {
                        throw new InvalidCastException(
                            $"Entry instancer for folder item {folder.ItemType} does not have interface {nameof(ISceneOutlinerParentInstancer)}");
                    }

                    instancer.SelectChildItem(item);
                }
            }
        }

        public void DeselectItem(ISceneOutlinerItem item)
        {
            if (item == null)
            {
                return;
            }
            
            // Mirrors SelectItem: a null item is ignored, and a foldered item is also deselected
            // in its folder's instancer.
            _entryInstancers[item.ItemType].DeselectOutlinerItem(item);
            
            // Update folders
            if (item is ISupportsFolder supportsFolder)
            {
                if (supportsFolder.CurrentFolder is UIClipFolder folder)
                {
                    if (_entryInstancers[folder.ItemType] is not ISceneOutlinerParentInstancer instancer)
                    {
                        throw new InvalidCastException(
                            $"Entry instancer for folder item {folder.ItemType} does not have interface {nameof(ISceneOutlinerParentInstancer)}");
                    }

                    instancer.DeselectChildItem(item);
                }
            }
        }

        public void SecondarySelectSceneOutlinerItem(ISceneOutlinerItem item, Relationship relationship)
        {
            // Unlike SelectItem there is no null check, so item must be non-null.
            _entryInstancers[item.ItemType].SecondarySelectEntryFromValue(item, relationship);
        }

        public void SecondaryDeselectAll()
        {
            foreach (var instancer in _entryInstancers.Values)
                instancer.SecondaryDeselectAll();
        }

        public void SetUserCanCreate(bool userCanCreate)
        {
            foreach (var instancer in _entryInstancers.Values)
                instancer.SetUserCanCreate(userCanCreate);
        }

        public void SetIsExportPanelOpen(bool isExportPanelOpen)
        {
            // The flag is stored first so that ToggleExportMode reads the new state. Only clip
            // instancers receive it.
            IsExportPanelOpen = isExportPanelOpen;
            foreach (var instancer in _entryInstancers.Values)
                if (instancer is ISceneOutlinerClipsInstancer clipsInstancer)
                    clipsInstancer.SetIsExportPanelOpen(isExportPanelOpen);
        }

        public void SetActiveClip(UIClip activeClip)
        {
            foreach (var instancer in _entryInstancers.Values)
                instancer.SetActiveClip(activeClip);
        }

        public void UpdateOutlinerSections()
        {
            foreach (var kv in _entryInstancers)
            {
                // Sections with no saved fold state default to expanded. New-entry notifications
                // are turned on here and turned off again in UnloadAndReset.
                kv.Value.SetIsExpanded(StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(kv.Key.GetCollapsibleSection(), true));
                kv.Value.SetNotifyOnNewEntries(true);
            }
        }

        public void AddOutlinerItem(ISceneOutlinerItem item)
        {
            var list = _outlinerEntries[item.ItemType];

            // Duplicates are ignored, and the section-size update runs only when the list actually
            // changes.
            if (list.Contains(item) == false)
            {
                list.Add(item);
                OnEntryAddedRemoved(item);
            }
        }

        public void RemoveOutlinerItem(ISceneOutlinerItem item)
        {
            var list = _outlinerEntries[item.ItemType];

            // Removing an item that is not present does nothing and triggers no notification.
            if (list.Contains(item))
            {
                list.Remove(item);
                OnEntryAddedRemoved(item);
            }
        }

        /// <summary>
        /// Only ClipFolder and RecordedClip changes recompute hasClips; all other types, Clip
        /// included, fall through. hasClips is true if either list is non-empty, so removing the
        /// last recorded clip while one folder remains keeps it true.
        /// </summary>
        private void OnEntryAddedRemoved(ISceneOutlinerItem item)
        {
            // must be called with HasClips to notify the outliner if it must shrink/expand between sections
            switch (item.ItemType)
            {
                case SceneElementType.ClipFolder:
                case SceneElementType.RecordedClip:
                {
                    var hasClips = _outlinerEntries[SceneElementType.ClipFolder].Count > 0 ||
                                        _outlinerEntries[SceneElementType.RecordedClip].Count > 0;
                    foreach (var item2 in _entryInstancers.Values.Where(x => x is ISceneOutlinerClipsInstancer)
                                 .Cast<ISceneOutlinerClipsInstancer>())
                    {
                        item2.SetHasClipsOrFolders(hasClips);
                    }
                    break;
                }
            }
        }

        public void UnloadAndReset()
        {
            // Clear
            foreach (var item in _outlinerEntries.Values)
            {
                // Lists are cleared rather than replaced, so each instancer keeps the same list it
                // got in Awake.
                item.Clear();
            }
            
            // reset all entry instancers
            foreach (var item in _entryInstancers)
            {
                // Each instancer is reset to having no active clip and no notifications; clip
                // instancers are also told there are no clips or folders.
                item.Value.SetActiveClip(null);
                item.Value.SetNotifyOnNewEntries(false);
                
                (item.Value as ISceneOutlinerClipsInstancer)?.SetHasClipsOrFolders(false);
            }
        }

        /// <summary>
        /// The Clip instancer must be a SceneOutlinerInstancerClip; otherwise the cast yields null
        /// and the call throws NullReferenceException.
        /// </summary>
        public void SetClipSectionDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback)
        {
            (_entryInstancers[SceneElementType.Clip] as SceneOutlinerInstancerClip).SetDragAndDropReceiverCallback(dragAndDropReceivedCallback);
        }

        public void SetShowPanel(bool showPanel)
        {
            ShowPanel = showPanel;
            // ShowPanel is updated before the change is raised, so listeners read the new value.
            RaiseOnValueChanged();
        }

        public void UpdateClipLengthLimitInfo(UpdateClipLengthLimitEventArgs args)
        {
            // Passes the totals through to the controller unchanged.
            _sceneClipLengthInfoController.UpdateTotalSceneClipsDuration(args.TotalClipsSeconds, args.TotalClipsDurationText, args.TotalClipsDurationDescription);
        }

        public void ItemFolderChanged(ItemFolderChangedEventArgs args)
        {
            // Only the instancer for the item's own type re-filters its rows after the folder
            // change.
            _entryInstancers[args.Item.ItemType].FilterDataSource();
        }
    }
}

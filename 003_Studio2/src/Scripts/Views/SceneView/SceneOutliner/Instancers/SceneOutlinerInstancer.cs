/*
 * Base class for the outliner sections, each listing one kind of scene element as
 * SceneOutlinerEntry rows. Initialize installs a filter rule and then an event-list data source on
 * the generic list base. InitializeAsFolder first scopes that same rule to one folder and then
 * binds the folder's own items. As the base creates or destroys rows, this class hooks or unhooks
 * each row's rename, context-menu and double-click events and re-raises them as section events.
 * Each state setter ends by raising onValueChanged so bound UI can refresh.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class SceneOutlinerInstancer : SelectListEntryGenericInstancer<SceneOutlinerEntry>,
        ISerializedProperty
    {
        /// <summary>
        /// Passed as the argument of onAddButtonPressed, so listeners can anchor a floating panel
        /// to this section's add button.
        /// </summary>
        [SerializeField] private FloatingPanelHookOnRequest sectionButtonHook;

        /// <summary>
        /// One rule per section. InitializeAsFolder sets its parent folder before Initialize
        /// installs it as the filter.
        /// </summary>
        private readonly SceneOutlinerEntryRule _listRule = new SceneOutlinerEntryRule();

        public abstract StudioRuntimes.Utilities.SceneElementType SceneElementType { get; }

        public bool IsVisible { get; protected set; } = true;
        public bool IsExpanded { get; private set; } = true;
        /// <summary>
        /// When true and the section is collapsed, each new row turns on
        /// ShowLabelForNewNumberOfEntries. SetIsExpanded clears that label again.
        /// </summary>
        private bool _notifyForNewEntries;
        public bool UserCanCreate { get; private set; }
        protected UIClip ActiveClip { get; private set; }

        public event EventHandler onValueChanged;
        public event EventHandler<bool> onFoldingChanged;
        public event EventHandler<RenameEntryArgs> onRenameEntry;
        public event EventHandler<ISceneOutlinerItem> onRequestContextMenu;
        public event EventHandler<ISceneOutlinerItem> onEntryDoubleClicked;
        public event EventHandler<FloatingPanelHookOnRequest> onAddButtonPressed;
        public event EventHandler<EventArgs> SyncSceneButtonPressed;

        public void Initialize(Entities.Abstractions.Generics.EventList<ISceneOutlinerItem> dataSource)
        {
            // The rule is installed before the data source is assigned.
            SetFilterRule(_listRule);
            SetDataSource(dataSource);
        }

        public void InitializeAsFolder(ISceneOutlinerFolder folder)
        {
            // The folder must be set on the rule before Initialize runs, because Initialize
            // installs the rule and binds the folder's item list in one step.
            _listRule.SetParentFolder(folder);
            Initialize(folder.FolderItems);
        }

        protected override void OnEntryToBeCreated(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onRenameRequested += Entry_onRenameRequested;
            entry.onRequestContextMenuItems += Entry_onRequestContextMenuItems;
            entry.onDoubleClick += Entry_onDoubleClick;

            // Example: with notify on and the section collapsed, an added row sets the label flag.
            // With the section expanded, the flag is left as it is.
            if (_notifyForNewEntries && IsExpanded == false)
            {
                ShowLabelForNewNumberOfEntries = true;
            }

            RaiseOnValueChanged();
        }

        protected override void OnEntryToBeDestroyed(SceneOutlinerEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onRenameRequested -= Entry_onRenameRequested;
            entry.onRequestContextMenuItems -= Entry_onRequestContextMenuItems;
            entry.onDoubleClick -= Entry_onDoubleClick;
            RaiseOnValueChanged();
        }

        private void Entry_onDoubleClick(object sender, ISceneOutlinerItem e)
        {
            onEntryDoubleClicked?.Invoke(this, e);
        }

        private void Entry_onRequestContextMenuItems(object sender, ISceneOutlinerItem e)
        {
            onRequestContextMenu?.Invoke(this, e);
        }

        protected void Entry_onRenameRequested(object sender, RenameEntryArgs e)
        {
            // Unlike the other forwards, this passes the originating row as sender rather than
            // this section, so listeners can tell which row asked. It is protected so a subclass
            // can forward rename requests from nested rows.
            onRenameEntry?.Invoke(sender, e);
        }


        public void SetNotifyOnNewEntries(bool notify)
        {
            _notifyForNewEntries = notify;
            RaiseOnValueChanged();
        }

        public void ToggleExpanded()
        {
            SetIsExpanded(!IsExpanded);
        }

        public void SetIsExpanded(bool isExpanded)
        {
            IsExpanded = isExpanded;
            // Any folding change, even to the current value, clears the new-entries label.
            ShowLabelForNewNumberOfEntries = false;
            onFoldingChanged?.Invoke(this, IsExpanded);

            RaiseOnValueChanged();
        }

        public virtual void SetActiveClip(UIClip activeClip)
        {
            ActiveClip = activeClip;
            FilterDataAndRaise();
        }

        public void SetUserCanCreate(bool userCanCreate)
        {
            UserCanCreate = userCanCreate;
            RaiseOnValueChanged();
        }

        public void StartEntryRename(ISceneOutlinerItem entry)
        {
            // Stops at the first row whose value equals the item. If no row shows the item,
            // nothing happens.
            foreach (var sceneOutlinerEntry in entries)
            {
                if (sceneOutlinerEntry.value == entry)
                {
                    sceneOutlinerEntry.StartRename();
                    return;
                }
            }
        }

        public void SelectOutlinerItem(ISceneOutlinerItem entryValue)
        {
            // A null or unmatched item falls through to DeselectAll, so an unknown item clears the
            // selection.
            if (entryValue != null)
            {
                var entryToSelect = entries.Find(x => x.value == entryValue);
                if (entryToSelect != null)
                {
                    SelectItemWithoutRaise(entryToSelect);
                    return;
                }
            }

            DeselectAll();
        }

        public void DeselectOutlinerItem(ISceneOutlinerItem entryValue)
        {
            var entryToDeselect = entries.Find(x => x.value == entryValue);
            if (entryToDeselect != null)
                entryToDeselect.SetSelected(false);
        }

        public void SecondarySelectEntryFromValue(ISceneOutlinerItem entryValue, Relationship relationship)
        {
            if (entryValue == null)
                return;

            // Find returns null when no row shows the item, and that case is skipped.
            ISecondarySelectable entryToSecondarySelect = entries.Find(x => x.value == entryValue);
            if (entryToSecondarySelect != null)
                entryToSecondarySelect.SetSecondarySelected(true, relationship);
        }

        public void SecondaryDeselectAll()
        {
            // Iterates over a ToList snapshot of the rows.
            foreach (ISecondarySelectable entry in entries.ToList())
            {
                entry.SetSecondarySelected(false, Relationship.None);
            }
        }


        public void FilterDataAndRaise()
        {
            FilterDataSource();
            RaiseOnValueChanged();
        }


        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Isolation mode means a clip is active. Some subclasses hide their add button while it is
        /// on.
        /// </summary>
        public bool IsInIsolationMode => ActiveClip != null;
        public bool HasEntries => GetEntriesCount() > 0;
        public bool ShowLabelForNewNumberOfEntries { get; private set; }
        /// <summary>
        /// GetEntriesCount can be overridden, so the count shown here and in HasEntries may come
        /// from elsewhere. F0 prints it with no decimals, for example 12 as "12".
        /// </summary>
        public String NumberOfEntriesString => $"{GetEntriesCount():F0}";

        public void RaiseOnAddButtonPressed()
        {
            onAddButtonPressed?.Invoke(this, sectionButtonHook);
        }
        
        public void RaiseOnSyncSceneButtonPressed()
        {
            SyncSceneButtonPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}

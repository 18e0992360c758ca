/*
 * A popup panel for editing the connection list of one LiveStreamingItem. _connectionItems is a
 * linked event list that is handed to the connections manager once in Awake as its data source;
 * SetEntryData links it to an item's connection list and ClearEntryData unlinks it. While the
 * panel is open it listens for the manager's delete requests and for the list's add and remove
 * events, and each add or remove saves player prefs and raises value changed. Initialize must run
 * before CreateConnectionEntry or DeleteConnectionEntry, because both call the tracking manager.
 */
using UnityEngine;
using Jalvorix.Smartsuit.Studio;
using Studio.LiveStreamFrames.Structs;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Studio2.Scripts.Models;
using Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;

namespace Assets.Studio2.Scripts.Views.LiveStreamingView.UI
{
    public class LiveStreamingTargetConnectionsPanel : PopupFloatingPanelSerializedProperty
    {
        #region fields
        [SerializeField]
        private LiveStreamingConnectionsManager liveStreamingConnectionsManager;

        private LiveStreamingItem _liveStreamingItem;

        /// <summary>
        /// The single list object given to the manager; it is relinked per item, so the manager's
        /// data source never changes.
        /// </summary>
        private readonly LinkedEventList<LiveStreamingConnectionItem> _connectionItems = new LinkedEventList<LiveStreamingConnectionItem>();

        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        #endregion

        #region unity_methods
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.LIVE_STREAM_POPUP_SETTINGS_PANEL;

        protected override void Awake()
        {
            base.Awake();
            liveStreamingConnectionsManager.SetDataSource(_connectionItems);
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // Subscriptions exist only while the panel is open, so list changes made while it is
            // closed do not save player prefs.
            liveStreamingConnectionsManager.onDeleteEntry += LiveStreamingConnectionsManager_onDeleteEntry;
            _connectionItems.onItemAdded += ConnectionItems_onItemAdded;
            _connectionItems.onItemRemoved += ConnectionItems_onItemRemoved;
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            liveStreamingConnectionsManager.onDeleteEntry -= LiveStreamingConnectionsManager_onDeleteEntry;
            _connectionItems.onItemAdded -= ConnectionItems_onItemAdded;
            _connectionItems.onItemRemoved -= ConnectionItems_onItemRemoved;
        }

        private void LiveStreamingConnectionsManager_onDeleteEntry(object sender, LiveStreamingConnectionItem e)
        {
            // Removes from the item's own list, not from _connectionItems, so SetEntryData must
            // have been called first or this dereferences null.
            _liveStreamingItem.liveStreamingConnectionItems.Remove(e);
            RaiseOnValueChanged();
        }

        private void ConnectionItems_onItemRemoved(object sender, LiveStreamingConnectionItem e)
        {
            SaveAndRaise();
        }
        private void ConnectionItems_onItemAdded(object sender, LiveStreamingConnectionItem e)
        {
            SaveAndRaise();
        }
        #endregion

        #region public_methods
        public void Initialize(IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }

        public void SetEntryData(LiveStreamingItem item)
        {
            _liveStreamingItem = item;
            _connectionItems.LinkTo(item.liveStreamingConnectionItems);

            // Only the CUSTOM target marks the item as custom for the manager.
            liveStreamingConnectionsManager.SetIsCustomItem(item.target == LiveStreamingTarget.CUSTOM);

            RaiseOnValueChanged();
        }

        public void ClearEntryData()
        {
            _liveStreamingItem = null;
            // After clearing, EntryIcon falls back to the UNKNOWN key and PluginName returns null.
            _connectionItems.UnLinkAndClear();
        }

        private void SaveAndRaise()
        {
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }
        #endregion

        #region for_actions
        /// <summary>
        /// A null item maps to the UNKNOWN icon key instead of throwing.
        /// </summary>
        public Sprite EntryIcon => StudioIconManager.Config.liveStreamingIcons.livestreamingPlugins[_liveStreamingItem?.target ?? LiveStreamingTarget.UNKNOWN];

        public string PluginName => _liveStreamingItem?.name;

        /// <summary>
        /// With no item, PluginName is null and concatenates as an empty string.
        /// </summary>
        public string EmptyStateText => "Add a connection for " + PluginName + " to start streaming to it";

        public bool HasNoEntries => _connectionItems.Count == 0;

        public void CreateConnectionEntry()
        {
            // Adds a default connection built for the item's target to the item's list, then
            // tracks the addition for that target.
            _liveStreamingItem.liveStreamingConnectionItems.Add(LiveStreamingConnectionItem.CreateDefaultItemFor(_liveStreamingItem.target));
            _mixPanelTrackingManager.TrackLiveStreamConnectionAdded(_liveStreamingItem.target);
        }


        public void DeleteConnectionEntry(LiveStreamingConnectionItem entry)
        {
            // Same removal as the manager's delete handler, plus tracking; both raise value
            // changed.
            _liveStreamingItem.liveStreamingConnectionItems.Remove(entry);
            _mixPanelTrackingManager.TrackLiveStreamConnectionDeleted(_liveStreamingItem.target);
            RaiseOnValueChanged();
        }
        #endregion for_actions
    }
}

/*
 * Backs the sync-status pop-up by exposing title, description, last-synced and offline-lease
 * texts, progress and speed figures, and pending-item visibility for binding. Initialize must run
 * before the panel opens: it stores the sync manager, gives dashboard items to one instancer and
 * scene data, through a linked event list, to another, and restores the collapsed state from
 * player prefs. While the panel is open it listens for connection changes, sync progress and newly
 * added scenes and raises a value-changed notification for each, and closing removes those
 * handlers. Most texts are computed on read from the manager's current status, which counts as
 * offline while no manager is set.
 */
using System;
using Entities.Abstractions;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Managers;
using StudioRuntimes.Syncing;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView
{
  public class SyncStatusPopUpPanel : PopupFloatingPanelSerializedProperty
  {
    /// <summary>
    /// Instancer for per-scene rows; gets its source and services in Initialize.
    /// </summary>
    [SerializeField] private SceneSyncingScenesManager syncingScenesManager;
    /// <summary>
    /// Instancer for dashboard item rows; also gets its source and tracking service in Initialize.
    /// </summary>
    [SerializeField] private DashboardSyncingItemsManager syncingDashboardItemsManager;
    
    private ISyncFrameworkManager _syncFrameworkManager;
    /// <summary>
    /// Local list linked to the manager's scene data; its onItemAdded refreshes the panel while it
    /// is open.
    /// </summary>
    private readonly LinkedEventList<SyncedScene> _sceneSyncingData = new();
    public override FloatingPanelIdentity Identity => FloatingPanelIdentity.SYNC_STATUS_PANEL;

    /// <summary>
    /// Falls back to the current time when no value is available, so LeaseTimeText then shows zero
    /// time remaining.
    /// </summary>
    private DateTime leaseTimeLeftTimestamp => _syncFrameworkManager?.GetTokenExpirationDate() ?? DateTime.Now;
    /// <summary>
    /// With no manager set yet, the panel reports OFFLINE.
    /// </summary>
    private SyncStatus status => _syncFrameworkManager?.syncStatus ?? SyncStatus.OFFLINE;


    public void Initialize(ISyncFrameworkManager syncFrameworkManager, IDashboardAPI dashboardAPI, IStudioMixPanelTrackingManager mixPanelTrackingManager)
    {
      _syncFrameworkManager = syncFrameworkManager;
      // Each instancer receives its data source before its Initialize call, and the scene list is
      // linked before being handed over.
      syncingDashboardItemsManager.SetDataSource(_syncFrameworkManager.GetDashboardSyncingItems());
      _sceneSyncingData.LinkTo(_syncFrameworkManager.GetSceneSyncingData());
      syncingScenesManager.SetDataSource(_sceneSyncingData);
      syncingScenesManager.Initialize(dashboardAPI, mixPanelTrackingManager);
      syncingDashboardItemsManager.Initialize(mixPanelTrackingManager);
      // Restores the pending-items section state, defaulting to expanded when nothing is saved.
      IsPendingSyncItemsExpanded = StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.SYNC_STATUS_PENDING_ITEMS, true);
    }

    /// <summary>
    /// Handlers are attached only while open, and the closing raise refreshes every bound value,
    /// since events that fired while closed were not received.
    /// </summary>
    protected override void OnPanelOpen()
    {
      base.OnPanelOpen();
     
      _sceneSyncingData.onItemAdded += SceneSyncingData_onItemAdded;
      _syncFrameworkManager.onConnectionStateChanged += SyncFrameworkManager_onConnectionStateChanged;
      _syncFrameworkManager.onSyncProgressUpdated += SyncFrameworkManager_onSyncProgressUpdated;

      RaiseOnValueChanged();
    }

    protected override void OnPanelClose()
    {
      base.OnPanelClose();

      _sceneSyncingData.onItemAdded -= SceneSyncingData_onItemAdded;
      _syncFrameworkManager.onConnectionStateChanged -= SyncFrameworkManager_onConnectionStateChanged;
      _syncFrameworkManager.onSyncProgressUpdated -= SyncFrameworkManager_onSyncProgressUpdated;
    }

    /// <summary>
    /// These handlers only trigger a refresh; the texts themselves are recomputed from the
    /// manager's status on read.
    /// </summary>
    private void SyncFrameworkManager_onConnectionStateChanged(object sender, ConnectionStatusChangedEventArgs e) => RaiseOnValueChanged();
    private void SceneSyncingData_onItemAdded(object sender, SyncedScene e) => RaiseOnValueChanged();

    /// <summary>
    /// Progress figures arrive only through this event, so they are cached and keep their last
    /// values after the panel closes.
    /// </summary>
    private void SyncFrameworkManager_onSyncProgressUpdated(object sender, SyncProgressChangedEventArgs e)
    {
      SyncProgressValue = e.progress;      
      SyncSpeed = e.currentSyncSpeed;
      TotalItemsToSync = e.totalItemsToSync;
      ItemsSynced = e.itemsSynced;
      
      RaiseOnValueChanged();
    }

    /// <summary>
    /// Unlike the icon tooltip, an unlisted status gets fallback text here instead of throwing.
    /// </summary>
    private string GetPanelTitle() => status switch
    {
      SyncStatus.UP_TO_DATE => "Up to date",
      SyncStatus.OFFLINE => "Offline / No connection",
      SyncStatus.SYNCING => "Syncing data",
      SyncStatus.ERROR => "Error syncing data",
      _ => "Unknown sync status"
    };

    private string GetDescriptionText() => status switch
    {
      SyncStatus.UP_TO_DATE => "All your data is synced to the cloud.",
      SyncStatus.OFFLINE=> "While you're offline, you can only access scenes that have previously been opened. All your changes will be synced the next time you go online.",
      SyncStatus.SYNCING => "Changes are being synced to our servers. You can keep working in the meantime.",
      SyncStatus.ERROR => "One or more errors occured while syncing your data to our servers.",
      _ => ""
    };

    /// <summary>
    /// Set by the header icon controller the first time the status becomes offline.
    /// </summary>
    public void SetFirstTimeOfflineState(bool state) => FirstTimeOffline = state;
    public bool IsOffline => status == SyncStatus.OFFLINE;
    public bool IsSyncing => status == SyncStatus.SYNCING;
    public bool HasPendingSyncItems => syncingDashboardItemsManager.HasVisibleEntries() || syncingScenesManager.HasVisibleEntries();
    /// <summary>
    /// The pending list is hidden while offline, even if visible entries exist.
    /// </summary>
    public bool ShowPendingSyncItems => HasPendingSyncItems && !IsOffline;
    public bool IsPendingSyncItemsExpanded { get; private set; }
    public bool FirstTimeOffline { get; private set; }
    public float SyncProgressValue { get; private set; }
    public int ItemsSynced { get; private set; }
    public int TotalItemsToSync { get; private set; }
    public string SyncPanelTitle => GetPanelTitle();
    public string SyncPanelDescription => GetDescriptionText();

    public string LastSyncedText
    {
      get
      {
        // Empty when no manager is set or nothing has synced yet.
        if (_syncFrameworkManager == null || _syncFrameworkManager.GetLastSyncedDate() == null) return string.Empty;
        return $"Last synced {(DateTime.Now - _syncFrameworkManager.GetLastSyncedDate().Value).ToReadableFormat()} ago";
      }
    }

    public string LeaseTimeText => $"{(leaseTimeLeftTimestamp - DateTime.Now).ToReadableFormat()} remaining of your offline license";
    public float SyncSpeed { get; private set; }
    /// <summary>
    /// Two decimals, so a speed of 12.5 reads "12.50 KB/s".
    /// </summary>
    public string SyncSpeedText => $"{SyncSpeed:F2} KB/s";
    /// <summary>
    /// Remaining count is total minus synced, so 10 total and 7 synced gives "Syncing" followed by
    /// the count text for 3 items.
    /// </summary>
    public string RemainingSyncItems => $"Syncing {UiUtilities.SingularPluralCountText(TotalItemsToSync - ItemsSynced, "item")}";

    public void LearnMoreClicked()
    {
      UiUtilities.OpenArticle(HelpArticles.OFFLINE_MODE_INFO);
      // The panel closes after the help article opens.
      CloseFloatingPanel();
    }

    public void ToggleExpanded()
    {
      // The toggle persists the new state in player prefs and returns it, so the stored and
      // displayed states stay the same.
      IsPendingSyncItemsExpanded = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections.SYNC_STATUS_PENDING_ITEMS);
      RaiseOnValueChanged();
    }
  }
}

/*
 * Drives the header's sync-status icon by turning sync-framework, dashboard and entitlement state
 * into an icon sprite, a tooltip and a hide flag, raising a value-changed notification after each
 * update. Awake subscribes to the three services' events and seeds the state from their current
 * values, and OnDestroy removes the same three handlers. The sync status pop-up is looked up
 * lazily from the floating-panel registry and initialized in Start with the injected services. The
 * first time the status becomes offline, the panel is flagged, that fact is saved to player prefs,
 * and the panel is opened through the hook.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using StudioRuntimes.Syncing;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView
{
  public class OnlineStatusIconController : SerializedPropertyBase
  {
    /// <summary>
    /// Hook that opens the sync status pop-up, used both when the icon is clicked and on the first
    /// offline transition.
    /// </summary>
    [SerializeField] private FloatingPanelHookOnRequest syncStatusHook;

    [StudioInject(StudioInjectionKey.ISyncFrameworkManager)]
    private readonly ISyncFrameworkManager _syncFrameworkManager;
    [StudioInject(StudioInjectionKey.DashboardAPI)]
    private readonly IDashboardAPI _dashboardAPI;
    [StudioInject(StudioInjectionKey.ICommercialManager)]
    private readonly ICommercialManager _commercialManager;
    [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
    private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
    private SyncStatusPopUpPanel _syncStatusPanel;
    /// <summary>
    /// Resolved from the floating-panel registry on first use and cached afterwards, so Awake and
    /// Start share one instance.
    /// </summary>
    private SyncStatusPopUpPanel syncStatusPanel
    {
      get
      {
        if (_syncStatusPanel == null) _syncStatusPanel = FloatingPanel.Get<SyncStatusPopUpPanel>(FloatingPanelIdentity.SYNC_STATUS_PANEL);
        return _syncStatusPanel;
      }
    }

    protected override void Awake()
    {
      base.Awake();
      _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
      _syncFrameworkManager.onConnectionStateChanged += SyncFrameworkManager_onConnectionStateChanged;
      _commercialManager.onSelectedTeamEntitlementsChanged += _commercialManager_onSelectedTeamEntitlementsChanged;
      // Seeds the hide flag and icon at once so the header is correct before any of the subscribed
      // events fires.
      SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
      SetSyncStatus(_syncFrameworkManager.syncStatus);
    }

    private void Start()
    {
      syncStatusPanel.Initialize(_syncFrameworkManager, _dashboardAPI, _mixPanelTrackingManager);
    }

    private void OnDestroy()
    {
      _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
      _syncFrameworkManager.onConnectionStateChanged -= SyncFrameworkManager_onConnectionStateChanged;
      _commercialManager.onSelectedTeamEntitlementsChanged -= _commercialManager_onSelectedTeamEntitlementsChanged;
    }

    /// <summary>
    /// Context-menu actions that push a fake status through the same handler a real connection
    /// change uses.
    /// </summary>
    [ContextMenu("Go offline")]
    public void GoOffline() => SyncFrameworkManager_onConnectionStateChanged(this, new ConnectionStatusChangedEventArgs(SyncStatus.OFFLINE));

    [ContextMenu("Go online")]
    public void GoOnline() => SyncFrameworkManager_onConnectionStateChanged(this, new ConnectionStatusChangedEventArgs(SyncStatus.UP_TO_DATE));

    /// <summary>
    /// A dashboard load carries no status, so the current status is re-read from the sync manager.
    /// </summary>
    private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e) => SetSyncStatus(_syncFrameworkManager.syncStatus);

    /// <summary>
    /// The update is queued through AsyncThread.RunOnMainThread, so the sprite and tooltip change
    /// on the main thread whatever thread raised the event.
    /// </summary>
    private void SyncFrameworkManager_onConnectionStateChanged(object sender, ConnectionStatusChangedEventArgs e) => AsyncThread.RunOnMainThread(() => SetSyncStatus(e.status));

    private void _commercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
    {
      SetCommercialManagerValues(e);
    }

    private void SetCommercialManagerValues(IPlanEntitlements entitlements)
    {
      // Entitlements with DisableSyncing set hide the icon entirely.
      HideIcon = entitlements.DisableSyncing;
      RaiseOnValueChanged();
    }

    private void SetSyncStatus(SyncStatus newSyncStatus)
    {
      // The sprite comes from the icon config's map keyed by sync status.
      StatusIcon = StudioIconManager.Config.connectionStatusIcons[newSyncStatus];
      // Any status other than these four throws NotImplementedException, so a new SyncStatus value
      // needs a tooltip here.
      TooltipText = newSyncStatus switch
      {
        SyncStatus.ERROR => "Sync errors",
        SyncStatus.UP_TO_DATE => "Up to date",
        SyncStatus.SYNCING => "Syncing data",
        SyncStatus.OFFLINE => "No connection - changes will be synced next time you go online",
        _ => throw new NotImplementedException(newSyncStatus.ToString())
      };

      // The prefs flag is set and saved before the panel opens, so the first-offline explanation
      // appears once per prefs store rather than on every offline event.
      if (!StudioRuntimeUnity.playerPrefs.hasOfflineInformationBeenShown && newSyncStatus == SyncStatus.OFFLINE)
      {
        syncStatusPanel.SetFirstTimeOfflineState(true);
        StudioRuntimeUnity.playerPrefs.hasOfflineInformationBeenShown = true;
        StudioRuntimeUnity.playerPrefs.Save();
        syncStatusHook.GrabControl();
      }
      // Raised after both icon and tooltip are set, so listeners see a matching pair.
      RaiseOnValueChanged();
    }

    public bool HideIcon { get; private set; }
    public string TooltipText { get; private set; }
    public Sprite StatusIcon { get; private set; }

    public void IconClicked() => syncStatusHook.GrabControl();
  }
}

/*
 * Instancer for dashboard sync rows that names each entry from its project and optional scene and
 * forwards entry failures to tracking. It also refilters its list whenever the "show own scenes
 * only" preference changes. Initialize must supply the tracking manager before any entry reports a
 * failure.
 */
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing
{
  public class DashboardSyncingItemsManager : EntryGenericInstancer<DashboardSyncingItemEntry>
  {
    private IStudioMixPanelTrackingManager mixPanelTrackingManager;

    protected override void Awake()
    {
      base.Awake();
      // Changing the own-scenes preference refilters the existing data source; the handler is
      // removed again in OnDestroy.
      StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
    }

    public void Initialize(IStudioMixPanelTrackingManager mixPanelTrackingManager)
    {
      this.mixPanelTrackingManager = mixPanelTrackingManager;
    }
    
    protected override void OnEntryToBeCreated(DashboardSyncingItemEntry entry)
    {
      base.OnEntryToBeCreated(entry);
      // A project "Alpha" with scene "Take1" becomes "Alpha/<b>Take1</b>", with the scene part
      // bolded by rich-text tags.
      if (entry.value.Scene != null) entry.SetEntryName(entry.value.Project.name + "/<b>" + entry.value.Scene.name + "</b>");
      else entry.SetEntryName(entry.value.Project.name);
      // Subscribed per entry at creation and removed when that entry is destroyed.
      entry.onSyncFailed += Entry_onSyncFailed;
    }

    protected override void OnEntryToBeDestroyed(DashboardSyncingItemEntry entry)
    {
      base.OnEntryToBeDestroyed(entry);
      entry.onSyncFailed -= Entry_onSyncFailed;
    }

    private void Entry_onSyncFailed(object sender, SyncingDashboardItem dashboardItem)
    {
      // Reports the failed item's asset and error through the tracking manager set in Initialize.
      mixPanelTrackingManager.TrackSyncErrorOccurred(dashboardItem.GetRmpAssetBase(), dashboardItem.Error);
    }

    private void ShowOwnScenesOnly_onValueChanged(object sender, bool e) => FilterDataSource();
  }
}

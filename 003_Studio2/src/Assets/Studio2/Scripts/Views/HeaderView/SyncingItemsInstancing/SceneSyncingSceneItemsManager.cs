/*
 * Nested instancer for one scene's item rows, with a lifecycle driven by the owning scene row:
 * Awake and OnDestroy are empty, and OnInstantiate and OnDestroyed run the base versions.
 * OnInstantiate also requires the filter rule to be a SyncPanelRemainingSceneItemsRule and sets
 * system-entry hiding from a feature flag that defaults to true. For each entry's status change,
 * SYNCED waits a configurable delay before refiltering and announcing the change, while FAILED
 * reports the error to tracking. onRemainingItemsChanged fires on entry creation, on entry removal
 * and after each delayed refilter.
 */
using System;
using System.Threading.Tasks;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes.Syncing;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing
{
  public class SceneSyncingSceneItemsManager : EntryGenericInstancer<SceneSyncingSceneItemEntry>, IAmInstantiated
  {
    [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
    private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
    
    /// <summary>
    /// Milliseconds a newly synced row stays as it is before the list is refiltered.
    /// </summary>
    [SerializeField] private int delayBeforeRemovingCompletedItemInMillis = 500;

    public event EventHandler onRemainingItemsChanged;

    protected override void Awake()
    {
      // NOTE: Leaving empty as this will be called from the parent manager in OnInstantiate
    }

    protected override void OnDestroy()
    {
      // NOTE: Leaving empty as this will be called from the parent manager in OnDestroyed
    }

    public void OnInstantiate()
    {
      base.Awake();

      // Any other rule type throws InvalidOperationException naming the actual and expected types.
      if(FilterRule is not SyncPanelRemainingSceneItemsRule syncItemsFilterRule) throw new InvalidOperationException($"Filter rule is {FilterRule.GetType().Name}, expected {typeof(SyncPanelRemainingSceneItemsRule)}");
      
      // Reads the feature flag, defaulting to true when it is not configured.
      syncItemsFilterRule.SetHideSystemEntries(SettingsManager.Current.GetValue("FeatureFlags.HideSystemGeneratedSyncEntries", true));
    }

    public void OnDestroyed()
    {
      base.OnDestroy();
    }

    protected override void OnEntryToBeCreated(SceneSyncingSceneItemEntry entry)
    {
      base.OnEntryToBeCreated(entry);
      entry.onSyncStatusChanged += Entry_onSyncStatusChanged;
      onRemainingItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnEntryToBeDestroyed(SceneSyncingSceneItemEntry entry)
    {
      base.OnEntryToBeDestroyed(entry);
      entry.onSyncStatusChanged -= Entry_onSyncStatusChanged;
      onRemainingItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Entry_onSyncStatusChanged(object sender, SyncItemStatus newSyncStatus)
    {
      switch (newSyncStatus)
      {
        case SyncItemStatus.SYNCED:
        {
          // Fire-and-forget; only a faulted task is logged, through Debug.LogException.
          FilterAndFireEvent().ContinueWith(t => Debug.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
          break;
        }
        case SyncItemStatus.FAILED:
        {
          var entry = sender as SceneSyncingSceneItemEntry;
          // The sender is the entry that raised the change, so its item's asset and error are
          // reported.
          _mixPanelTrackingManager.TrackSyncErrorOccurred(entry.value.RmpSceneAsset, entry.value.Error);
          break;
        }
      }
    }

    private async Task FilterAndFireEvent()
    {
      // The delay runs before refiltering, so each SYNCED status schedules its own refilter and
      // announcement.
      await Task.Delay(delayBeforeRemovingCompletedItemInMillis);
      FilterDataSource();
      onRemainingItemsChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}

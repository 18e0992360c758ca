/*
 * Row for one item in a scene's sync list that tracks its upload progress and status. For the
 * row's lifetime it listens to the item's progress and status events, stores the latest progress
 * fraction and refreshes its bound values. Status changes are re-raised as onSyncStatusChanged for
 * the owning manager, which uses them to refilter and report failures.
 */
using System;
using Studio2.Scripts.Models;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing
{
  public class SceneSyncingSceneItemEntry : DataViewEntryWithProperty<SyncingSceneItem>
  {
    public float SyncProgress { get; private set; }
    
    public event EventHandler<SyncItemStatus> onSyncStatusChanged;

    protected override string ViewName => value.RmpSceneAsset.name;

    protected override void OnEntryStart()
    {
      base.OnEntryStart();
      value.Progress.onProgressUpdated += Progress_onProgressUpdated;
      value.onStatusUpdated += Value_onStatusUpdated;
      // An item already SYNCED when the row starts shows full progress (1) instead of 0.
      if (value.status == SyncItemStatus.SYNCED) SyncProgress = 1;
      RaiseOnValueChanged();
    }

    public override void OnEntryDestroyed()
    {
      base.OnEntryDestroyed();
      value.Progress.onProgressUpdated -= Progress_onProgressUpdated;
      value.onStatusUpdated -= Value_onStatusUpdated;
    }

    private void Progress_onProgressUpdated(object sender, float e)
    {
      SyncProgress = e;
      RaiseOnValueChanged();
    }

    private void Value_onStatusUpdated(object sender, SyncItemStatus e)
    {
      onSyncStatusChanged?.Invoke(this, e);
      RaiseOnValueChanged();
    }
    
    private string GetStatusText() => value.status switch
    {
      SyncItemStatus.FAILED => $"Sync failed: {value.Error}",
      SyncItemStatus.UPLOADING => $"Syncing data: {SyncProgress * 100}%",
      SyncItemStatus.WAITING => "Waiting to sync",
      SyncItemStatus.SYNCED => "Sync completed",
      _ => ""
    };

    public string SceneItemName => value.RmpSceneAsset.name;
    public string StatusTooltip => GetStatusText();
    /// <summary>
    /// The progress indicator is hidden only for failed items.
    /// </summary>
    public bool ShowProgressIndicator => value.status != SyncItemStatus.FAILED;
  }
}

/*
 * One row in the dashboard pending-items list, bound to a SyncingDashboardItem. For the row's
 * lifetime it listens to the item's status updates, refreshing its bound values each time and
 * re-raising FAILED as onSyncFailed so the owning manager can report it. Tooltip, icon sprite and
 * icon colour are all derived from the item's current status when read.
 */
using System;
using GarmeDor.models;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.ColorManagement;
using StudioRuntimes.Syncing;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing
{
  public class DashboardSyncingItemEntry : DataViewEntryWithProperty<SyncingDashboardItem>
  {
    public event EventHandler<SyncingDashboardItem> onSyncFailed;
    
    protected override string ViewName => value.GetRmpAssetBase().name;

    protected override void OnEntryStart()
    {
      base.OnEntryStart();
      value.onStatusUpdated += Value_OnStatusUpdated;
    }

    public override void OnEntryDestroyed()
    {
      base.OnEntryDestroyed();
      value.onStatusUpdated -= Value_OnStatusUpdated;
    }

    private void Value_OnStatusUpdated(object sender, SyncItemStatus e)
    {
      // Fires on every FAILED update received, so repeated failures are reported each time.
      if(e == SyncItemStatus.FAILED) onSyncFailed?.Invoke(this, value);
      RaiseOnValueChanged();
    }

    private string GetStatusText() => value.status switch
    {
      SyncItemStatus.FAILED => "Sync failed: " + value.Error?.GetBaseException().Message,
      SyncItemStatus.UPLOADING => "Syncing data",
      SyncItemStatus.WAITING => "Waiting to sync",
      SyncItemStatus.SYNCED => "Sync completed",
      _ => ""
    };

    public void SetEntryName(string name) => ItemName = name;
    public string ItemName { get; private set; }
    public string StatusTooltip => GetStatusText();
    /// <summary>
    /// The status icon is shown only for failed items.
    /// </summary>
    public bool ShowStatusIcon => value.status == SyncItemStatus.FAILED;
    public Sprite IconSprite => StudioIconManager.Config.syncItemStatusIcons[value.status];
    /// <summary>
    /// Failed items use the error signal colour; every other status uses the normal icon colour.
    /// </summary>
    public Color IconColor => value.status == SyncItemStatus.FAILED ? StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary) : StudioColorManager.GetColor(UIColorTags.PrimaryIconNormal);
  }
}

/*
 * A row for one synced scene that hosts its own nested list of per-item rows. On start it links a
 * local event list to the scene's syncing items, starts the nested manager by hand through
 * OnInstantiate and gives it that list. On destroy it unlinks, drops its handlers and calls the
 * nested OnDestroyed. It subscribes to every added item's status updates, re-raising failed ones
 * as onSyncFailed. Scene-level errors come from the scene's status-changed event and show as an
 * icon only while no nested rows are visible.
 */
using System;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Syncing;
using UnityEngine;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing
{
  public class SceneSyncingSceneEntry : DataViewEntryWithProperty<SyncedScene>
  {
    /// <summary>
    /// Nested manager whose own Awake and OnDestroy are empty, so this entry drives its lifecycle.
    /// </summary>
    [SerializeField] private SceneSyncingSceneItemsManager sceneItemsManager;
    
    /// <summary>
    /// Local copy linked to the scene's syncing items and used as the nested manager's data source.
    /// </summary>
    private readonly LinkedEventList<SyncingSceneItem> sceneSyncingItems = new();
    /// <summary>
    /// Rows start expanded; the state is kept only in memory.
    /// </summary>
    public bool IsExpanded { get; private set; } = true;
    private string sceneName;
    private Exception syncErrorException;

    public event EventHandler<SyncingSceneItem> onSyncFailed;
    protected override string ViewName => value.sceneId?.Value;

    protected override void OnEntryStart()
    {
      base.OnEntryStart();
      sceneSyncingItems.LinkTo(value.syncingItems);
      // Seeds the error from the scene before any status-change event arrives.
      syncErrorException = value.Error;
      // OnInstantiate runs the manager's deferred base Awake, so it comes before SetDataSource.
      sceneItemsManager.OnInstantiate();
      sceneItemsManager.SetDataSource(sceneSyncingItems);
      sceneSyncingItems.onItemAdded += SyncingItems_OnItemAdded;
      sceneSyncingItems.onItemRemoved += SyncingItems_onItemRemoved;
      value.onSyncStatusChanged += SceneSynced_onSyncStatusChanged;
      sceneItemsManager.onRemainingItemsChanged += SceneItemsManager_onRemainingItemsChanged;
    }

    public override void OnEntryDestroyed()
    {
      base.OnEntryDestroyed();
      // Unlinks from the scene's list and empties the local copy before the handlers are removed.
      sceneSyncingItems.UnLinkAndClear();
      value.onSyncStatusChanged -= SceneSynced_onSyncStatusChanged;
      sceneSyncingItems.onItemAdded -= SyncingItems_OnItemAdded;
      sceneSyncingItems.onItemRemoved -= SyncingItems_onItemRemoved;
      sceneItemsManager.onRemainingItemsChanged -= SceneItemsManager_onRemainingItemsChanged;
      sceneItemsManager.OnDestroyed();
    }

    private void SceneItemsManager_onRemainingItemsChanged(object sender, EventArgs args)
    {
      RaiseOnValueChanged();
    }

    private void SceneSynced_onSyncStatusChanged(object sender, SyncStatusChangedEventArgs e)
    {
      // Replaces the stored error, so a null error clears the status icon.
      syncErrorException = e.Error;
      RaiseOnValueChanged();
    }

    private void SyncingItems_OnItemAdded(object sender, SyncingSceneItem syncItem)
    {
      // Each added item gets a status handler, which is removed again when the item leaves the
      // list.
      syncItem.onStatusUpdated += SyncItem_onStatusUpdated;
      RaiseOnValueChanged();
    }

    private void SyncingItems_onItemRemoved(object sender, SyncingSceneItem syncItem)
    {
      syncItem.onStatusUpdated -= SyncItem_onStatusUpdated;
      RaiseOnValueChanged();
    }

    private void SyncItem_onStatusUpdated(object sender, SyncItemStatus syncStatus)
    {
      // The event's sender is cast to the syncing item and passed on with the failure.
      if (syncStatus == SyncItemStatus.FAILED) onSyncFailed?.Invoke(this, (SyncingSceneItem)sender);
      RaiseOnValueChanged();
    }
    
    public void SetSceneName(string name)
    {
      sceneName = name;
      RaiseOnValueChanged();
    }
    
    /// <summary>
    /// Before SetSceneName is called this reads just "Scene: ".
    /// </summary>
    public string SceneName => "Scene: " + sceneName;
    public string ErrorTooltip => syncErrorException?.GetBaseException().Message;
    public bool HasSyncingItems => sceneItemsManager.HasVisibleEntries();
    /// <summary>
    /// The error icon appears only when an error is stored and the nested list shows no rows.
    /// </summary>
    public bool IsStatusIconVisible => syncErrorException != null && !HasSyncingItems;
    /// <summary>
    /// Count of nested entries, rendered as text for the collapsed header.
    /// </summary>
    public string SyncingItemsCountText => sceneItemsManager.GetEntriesCount().ToString();

    public void ToggleIsExpanded()
    {
      IsExpanded = !IsExpanded;
      RaiseOnValueChanged();
    }
  }
}

/*
 * Filters the remaining scene items in the sync panel, without sorting or capping. Unsynced items
 * are always dropped. While hiding is on, camera, marker, universal-controller clip and
 * asset-group entries are dropped as well. SetHideSystemEntries toggles hiding.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models.assets;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class SyncPanelRemainingSceneItemsRule : FilteredEventListRule<SyncingSceneItem>
{
    /// <summary>
    /// Hiding is on until SetHideSystemEntries(false) is called.
    /// </summary>
    private bool _hideSystemEntries = true;

    public void SetHideSystemEntries(bool hideSystemEntries)
    {
        _hideSystemEntries = hideSystemEntries;
    }
    
    /// <summary>
    /// Checks the asset's type and clip subtype, then whether it is a group. Any other kind of
    /// scene asset counts as non-system.
    /// </summary>
    private bool IsSystemEntry(SyncingSceneItem syncItem)
    {
        if (syncItem.RmpSceneAsset is RmpAsset asset)
        {
            if (asset.AssetType is var t and (RmpAssetType.CAMERA or RmpAssetType.MARKER))
            {
                return true;
            }
            
            if (asset.ClipSubType == RmpClipSubType.UNIVERSAL_CONTROLLER)
            {
                return true;
            }
        }
        
        if (syncItem.RmpSceneAsset is RmpAssetGroup)
        {
            return true;
        }
        
        return false;
    }
    
    #region FilteredEventListRule<SyncingSceneItem>
    
    public override IEnumerable<SyncingSceneItem> FilterList(IEnumerable<SyncingSceneItem> listToFilter)
    {
        // Both conditions must hold: status is not Unsynced, and either hiding is off or the item
        // is not a system entry.
        return listToFilter.Where(x =>
            x.status != SyncItemStatus.Unsynced && (!_hideSystemEntries || !IsSystemEntry(x))
        );
    }

    public override IEnumerable<SyncingSceneItem> LimitList(IEnumerable<SyncingSceneItem> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<SyncingSceneItem> SortList(IEnumerable<SyncingSceneItem> listToSort)
    {
        return listToSort;
    }
    
    #endregion
}

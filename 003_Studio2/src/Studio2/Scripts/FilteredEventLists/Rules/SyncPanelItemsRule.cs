/*
 * Filters synced scenes by ownership, without sorting or capping. The filter only applies while
 * the showOwnScenesOnly preference is on. It then compares against the user given to UpdateUser.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using StudioRuntimes;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class SyncPanelSceneItemsRule : FilteredEventListRule<SyncedScene>, INeedStudioUserRule
{
    private StudioUser _studioUser;
    
    public void UpdateUser(StudioUser user)
    {
        _studioUser = user;
    }
    
    #region FilteredEventListRule<SyncedScene>
    
    public override IEnumerable<SyncedScene> FilterList(IEnumerable<SyncedScene> listToFilter)
    {            
        if (!StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value)
        {
            return listToFilter;
        }
        // A scene is kept if any one of its syncing items was created by the user. A scene with an
        // empty syncingItems list is dropped. Exists is List<T>.Exists, so syncingItems is a list.
        return listToFilter.Where(x => x.syncingItems.Exists(y => y.RmpSceneAsset.created_by == _studioUser?.userId));
    }

    public override IEnumerable<SyncedScene> LimitList(IEnumerable<SyncedScene> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<SyncedScene> SortList(IEnumerable<SyncedScene> listToSort)
    {
        return listToSort;
    }
    
    #endregion
}    

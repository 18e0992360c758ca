/*
 * Filters sync panel dashboard items by scene ownership, without sorting or capping. The filter
 * only applies while the showOwnScenesOnly preference is on. UpdateUser supplies the user to
 * compare against.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using StudioRuntimes;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class SyncPanelDashboardItemsRule : FilteredEventListRule<SyncingDashboardItem>, INeedStudioUserRule
{
    private StudioUser _studioUser;
    
    public void UpdateUser(StudioUser user)
    {
        _studioUser = user;
    }

    #region FilteredEventListRule<SyncingDashboardItem>

    public override IEnumerable<SyncingDashboardItem> FilterList(IEnumerable<SyncingDashboardItem> listToFilter)
    {            
        // With the preference off, the input sequence is returned as is.
        if (!StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value)
        {
            return listToFilter;
        }
        // An item with no Scene gives a null creator. It is kept only when the compared user id is
        // also null, as before any UpdateUser call.
        return listToFilter.Where(x => x.Scene?.created_by == _studioUser?.userId);
    }

    public override IEnumerable<SyncingDashboardItem> LimitList(IEnumerable<SyncingDashboardItem> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<SyncingDashboardItem> SortList(IEnumerable<SyncingDashboardItem> listToSort)
    {
        return listToSort;
    }
    
    #endregion
}    

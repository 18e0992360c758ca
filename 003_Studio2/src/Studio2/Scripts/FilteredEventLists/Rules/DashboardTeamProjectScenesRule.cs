/*
 * Filters, orders and caps the dashboard's list of scenes; the max-range base class supplies the
 * cap. FilterList drops deleted scenes. When the showOwnScenesOnly player preference is on, it
 * also drops scenes not created by the user last passed to UpdateUser. SortList orders by the
 * current SortingOption. Before any UpdateUser call, the creator check compares against a null id.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Helpers;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes;


namespace Studio2.Scripts.FilteredEventLists.Rules;

public class DashboardTeamProjectScenesRule : 
    MaxInstancedElementsRuleGeneric<GarmeDor.models.RmpScene>, 
    INeedStudioUserRule, 
    IHasSorting
{
    private StudioUser _studioUser;
    
    /// <summary>
    /// Defaults to last-modified date, descending, so the most recently changed scenes come first.
    /// </summary>
    public SortingOption Sorting { get; private set; } = new(SortingTypes.ByLastModifiedDate, true);
    
    
    public void UpdateUser(StudioUser user)
    {
        _studioUser = user;
    }
    
    public void SetSortingOption(SortingOption sortingOption)
    {
        Sorting = sortingOption;
    }
    
    public override IEnumerable<GarmeDor.models.RmpScene> FilterList(IEnumerable<GarmeDor.models.RmpScene> listToFilter)
    {
        // Deferred LINQ: the preference and _studioUser are read when the result is enumerated,
        // not when FilterList is called.
        return listToFilter.Where(x => !x.is_deleted && 
                                       (!StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value ||
                                        x.created_by == _studioUser?.userId));
    }

    public override IEnumerable<GarmeDor.models.RmpScene> SortList(IEnumerable<GarmeDor.models.RmpScene> listToSort)
    {
        // Created date and name have their own arms; any other sorting type, including the default
        // ByLastModifiedDate, falls to the last-modified arm. For names, OfType turns the helper's
        // result back into scenes and skips any item that is not an RmpScene.
        return Sorting?.SortingType switch
        {
            SortingTypes.ByCreatedDate => Sorting.IsDescending
                ? listToSort.OrderByDescending(x => x.created_at)
                : listToSort.OrderBy(x => x.created_at),
            SortingTypes.ByName => 
                Sorting.IsDescending
                    ? FilterListHelper.AlphanumericSortDescending(listToSort).OfType<GarmeDor.models.RmpScene>()
                    : FilterListHelper.AlphanumericSortAscending(listToSort).OfType<GarmeDor.models.RmpScene>(),
            _ => Sorting.IsDescending
                ? listToSort.OrderByDescending(x => x.last_modified)
                : listToSort.OrderBy(x => x.last_modified)
        };
    }
}

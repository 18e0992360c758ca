/*
 * Filters, orders and caps the dashboard's project list, and records whether the cap cut anything
 * off. FilterList drops deleted projects and can keep only user-modifiable ones. Unless the
 * TeamSharedScenes feature flag is on, it also keeps only projects created by the current user.
 * SortList matches the scenes rule. LimitList counts its input before delegating to the base cap,
 * which sets HasMoreProjectsToShow for the UI.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Helper;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Helpers;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes;


namespace Studio2.Scripts.FilteredEventLists.Rules;

public class DashboardTeamProjectsRule : 
    MaxInstancedElementsRuleGeneric<GarmeDor.models.RmpProject>,
    IUserModifiableContentRule, 
    INeedStudioUserRule,
    IHasSorting
{
    private StudioUser _studioUser;
    private bool _onlyUserModifiable;
    
    public SortingOption Sorting { get; private set; } = new(SortingTypes.ByLastModifiedDate, true);
    /// <summary>
    /// Set only by LimitList, so it reflects the most recent list passed through the limit step.
    /// </summary>
    public bool HasMoreProjectsToShow { get; private set; }
    
    
    public void UpdateUser(StudioUser user)
    {
        _studioUser = user;
    }
    
    public void SetSortingOption(SortingOption sortingOption)
    {
        Sorting = sortingOption;
    }

    public void SetOnlyUserModifiable(bool onlyUserModifiable)
    {
        _onlyUserModifiable = onlyUserModifiable;
    }

    public override IEnumerable<GarmeDor.models.RmpProject> FilterList(IEnumerable<GarmeDor.models.RmpProject> listToFilter)
    {
        // With the feature flag on, every non-deleted project passes whatever its creator; with it
        // off, the creator must equal the stored user's id.
        return listToFilter.Where(x => !x.is_deleted 
                                       && (!_onlyUserModifiable || x.IsUserModifiable())
                                       && (FeatureFlags.TeamSharedScenes.IsEnabled || x.created_by == _studioUser?.userId)
        );
    }

    public override IEnumerable<GarmeDor.models.RmpProject> SortList(IEnumerable<GarmeDor.models.RmpProject> listToSort)
    {
        return Sorting.SortingType switch
        {
            SortingTypes.ByCreatedDate => Sorting.IsDescending
                ? listToSort.OrderByDescending(x => x.created_at)
                : listToSort.OrderBy(x => x.created_at),
            SortingTypes.ByName =>
                Sorting.IsDescending
                    ? FilterListHelper.AlphanumericSortDescending(listToSort).OfType<GarmeDor.models.RmpProject>()
                    : FilterListHelper.AlphanumericSortAscending(listToSort).OfType<GarmeDor.models.RmpProject>(),
            _ => Sorting.IsDescending
                ? listToSort.OrderByDescending(x => x.last_modified)
                : listToSort.OrderBy(x => x.last_modified)
        };
    }

    public override IEnumerable<GarmeDor.models.RmpProject> LimitList(IEnumerable<GarmeDor.models.RmpProject> listToLimit)
    {
        // A collection gives its Count without enumerating. Any other sequence is enumerated here
        // by Count() and again by base.LimitList, so a deferred query runs twice.
        var count = listToLimit is ICollection<GarmeDor.models.RmpProject> collection
            ? collection.Count
            : listToLimit.Count();

        // For example, with MaxRangeValue 10, 12 projects set this true and the base returns the
        // first 10. This is computed even while ApplyMaxRange is false and nothing is cut.
        HasMoreProjectsToShow = count > MaxRangeValue;
        
        return base.LimitList(listToLimit);
    }
}

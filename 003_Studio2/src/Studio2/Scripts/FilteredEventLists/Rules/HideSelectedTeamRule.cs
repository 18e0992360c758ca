/*
 * Removes the currently selected team from a team list, leaving order and every other team
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using StudioRuntimes;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class HideSelectedTeamRule : FilteredEventListRule<RmpTeam>
{
    #region FilteredEventListRule<RmpTeam>
    
    public override IEnumerable<RmpTeam> FilterList(IEnumerable<RmpTeam> listToFilter)
    {
        // The selected id is read on each enumeration, so a selection change affects results
        // enumerated afterwards.
        return listToFilter.Where(x => x.team_id != StudioRuntimeUnity.selectedTeamId);
    }

    public override IEnumerable<RmpTeam> LimitList(IEnumerable<RmpTeam> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<RmpTeam> SortList(IEnumerable<RmpTeam> listToSort)
    {
        return listToSort;
    }

    #endregion
}

/*
 * Keeps DashboardTeamProjectScenesRule's filtering and limiting, but orders scenes newest first by
 * last_modified.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using StudioRuntimes.FileAPI;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardRecentEditedScenesRule : DashboardTeamProjectScenesRule
    {
        public override IEnumerable<GarmeDor.models.RmpScene> SortList(IEnumerable<GarmeDor.models.RmpScene> listToSort)
        {
            return listToSort.OrderByDescending(x => x.last_modified);
        }
    }
}

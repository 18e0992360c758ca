/*
 * Orders scenes newest first by last_modified and leaves filtering and limiting to
 * MaxInstancedElementsRuleGeneric<RmpScene>. OrderByDescending is stable, so scenes with equal
 * timestamps keep their source order.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models;
using StudioRuntimes;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using StudioRuntimes.FileAPI;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardSampleScenesRule : MaxInstancedElementsRuleGeneric<RmpScene>
    {
        public override IEnumerable<RmpScene> SortList(IEnumerable<RmpScene> listToSort)
        {
            return listToSort.OrderByDescending(x => x.last_modified);
        }
        
    }
}

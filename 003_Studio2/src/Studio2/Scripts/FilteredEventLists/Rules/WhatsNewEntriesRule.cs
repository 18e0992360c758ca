/*
 * Keeps only visible release-info entries and orders them by Version, highest first, without
 * capping.
 */
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.InfoContent;
using StudioRuntimes;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class WhatsNewEntriesRule : FilteredEventListRule<StudioReleaseInfo>
{
    #region FilteredEventListRule<StudioReleaseInfo>
    
    public override IEnumerable<StudioReleaseInfo> FilterList(IEnumerable<StudioReleaseInfo> listToFilter)
    {
        return listToFilter.Where(x => x.Visible);
    }

    public override IEnumerable<StudioReleaseInfo> SortList(IEnumerable<StudioReleaseInfo> listToSort)
    {
        // Ordering uses Version's own comparison. Equal versions keep their incoming order.
        return listToSort.OrderByDescending(x => x.Version);
    }

    public override IEnumerable<StudioReleaseInfo> LimitList(IEnumerable<StudioReleaseInfo> listToLimit)
    {
        return listToLimit;
    }
    
    #endregion
}

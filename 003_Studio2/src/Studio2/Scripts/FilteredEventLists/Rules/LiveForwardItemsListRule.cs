/*
 * Passes live-streaming items through unfiltered and uncapped, only ordering them by SortOrder.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using StudioRuntimes;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class LiveForwardItemsListRule : FilteredEventListRule<LiveStreamingItem>
{
    #region FilteredEventListRule<LiveStreamingItem>
    
    public override IEnumerable<LiveStreamingItem> FilterList(IEnumerable<LiveStreamingItem> listToFilter)
    {
        return listToFilter;
    }

    public override IEnumerable<LiveStreamingItem> LimitList(IEnumerable<LiveStreamingItem> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<LiveStreamingItem> SortList(IEnumerable<LiveStreamingItem> listToSort)
    {
        // OrderBy is stable, so items with equal SortOrder keep their incoming relative order;
        // ascending puts the lowest value first.
        return listToSort.OrderBy(x => x.SortOrder);
    }
    
    #endregion
}

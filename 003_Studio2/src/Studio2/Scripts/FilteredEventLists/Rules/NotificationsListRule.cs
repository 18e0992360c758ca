/*
 * Passes notifications through unfiltered and uncapped, only reordering them by persistence.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Persistence.Notifications;
using StudioRuntimes;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class NotificationsListRule : FilteredEventListRule<INotification>
{
    public override IEnumerable<INotification> FilterList(IEnumerable<INotification> listToFilter)
    {
        return listToFilter;
    }

    public override IEnumerable<INotification> LimitList(IEnumerable<INotification> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<INotification> SortList(IEnumerable<INotification> listToSort)
    {
        // false sorts before true, so non-persistent notifications come first and persistent ones
        // last. The stable sort keeps incoming order within each group.
        return listToSort.OrderBy(x => x.IsPersistent);
    }
}

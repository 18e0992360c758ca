/*
 * Passes motion library facets through unfiltered and uncapped, ordering them with the helper's
 * descending alphanumeric sort.
 */
using System.Collections.Generic;
using Studio2.Scripts.Helpers;
using JalvorixSession.models;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class MotionLibraryFacetsRule : FilteredEventListRule<IMotionLibrarySearchParameter>
{
    public override IEnumerable<IMotionLibrarySearchParameter> FilterList(IEnumerable<IMotionLibrarySearchParameter> listToFilter)
    {
        return listToFilter;
    }

    public override IEnumerable<IMotionLibrarySearchParameter> LimitList(IEnumerable<IMotionLibrarySearchParameter> listToLimit)
    {
        return listToLimit;
    }

    public override IEnumerable<IMotionLibrarySearchParameter> SortList(IEnumerable<IMotionLibrarySearchParameter> listToSort)
    {
        // This returns the helper's result directly, without the OfType step the dashboard rules
        // apply.
        return FilterListHelper.AlphanumericSortDescending(listToSort);
    }
}

/*
 * Applies the same descending alphanumeric sort as the facets rule, but inherits the max-range
 * cap. While ApplyMaxRange is true, at most MaxRangeValue options come out.
 */
using System.Collections.Generic;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using Studio2.Scripts.Helpers;
using JalvorixSession.models;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class MotionLibraryFilterOptionsRule : MaxInstancedElementsRuleGeneric<IMotionLibrarySearchParameter>
{
    public override IEnumerable<IMotionLibrarySearchParameter> SortList(IEnumerable<IMotionLibrarySearchParameter> listToSort)
    {
        return FilterListHelper.AlphanumericSortDescending(listToSort);
    }
}

/*
 * Untyped base for filter rules: FilteredReadOnlyEventList runs FilterList, SortList and LimitList
 * in that order over object sequences.
 */
using System.Collections.Generic;

namespace Studio2.Scripts.FilteredEventLists
{
    [System.Serializable]
    public abstract class FilteredEventListRuleObject : IFilteredEventListRule
    {
        public abstract IEnumerable<object> FilterList(IEnumerable<object> listToFilter);
        public abstract IEnumerable<object> SortList(IEnumerable<object> listToSort);
        public abstract IEnumerable<object> LimitList(IEnumerable<object> listToLimit);
    }
}

/*
 * Adapts typed rules to the untyped rule interface: subclasses implement filter, sort and limit
 * over T, and the object overloads cast each element to T, call the typed version and cast the
 * results back. Callers that hold only object sequences can therefore run typed rules.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using StudioRuntimes.FileAPI;
using StudioRuntimes.FileAPI.Dashboard;

namespace Studio2.Scripts.FilteredEventLists
{
    [System.Serializable]
    public abstract class FilteredEventListRule<T> : FilteredEventListRuleObject, IFilteredEventListRule<T>
    {
        public abstract IEnumerable<T> FilterList(IEnumerable<T> listToFilter);
        public abstract IEnumerable<T> SortList(IEnumerable<T> listToSort);
        public abstract IEnumerable<T> LimitList(IEnumerable<T> listToLimit);

        public override IEnumerable<object> FilterList(IEnumerable<object> listToFilter)
        {
            // Cast is lazy, so an element that is not a T throws InvalidCastException only when
            // the result is enumerated, not at this call.
            return FilterList(listToFilter.Cast<T>()).Cast<object>();
        }

        public override IEnumerable<object> SortList(IEnumerable<object> listToSort)
        {
            return SortList(listToSort.Cast<T>()).Cast<object>();
        }

        public override IEnumerable<object> LimitList(IEnumerable<object> listToLimit)
        {
            return LimitList(listToLimit.Cast<T>()).Cast<object>(); 
        }
    }
}

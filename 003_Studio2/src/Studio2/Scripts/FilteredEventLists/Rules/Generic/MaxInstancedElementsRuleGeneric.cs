/*
 * Base rule that passes items through unfiltered and unsorted. While ApplyMaxRange is true, it
 * keeps only the first MaxRangeValue items, 10 unless changed. Subclasses override filtering or
 * sorting and inherit the cap.
 */
using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.FilteredEventLists.Rules.Generic;

public class MaxInstancedElementsRuleGeneric<T> : 
    FilteredEventListRule<T>,
    IMaxInstancedElementsRule
{

    #region IMaxInstancedElementsRule

    public virtual bool ApplyMaxRange { get; private set; } = true;

    public virtual int MaxRangeValue { get; protected set; }  = 10;

    public void UpdateMaxRangeValue(int maxRange)
    {
        MaxRangeValue = maxRange;
    }
    
    public void SetApplyMaxRange(bool apply)
    {
        ApplyMaxRange = apply;
    }
    #endregion
    
    #region FilteredEventListRule
    
    public override IEnumerable<T> FilterList(IEnumerable<T> listToFilter)
    {
        return listToFilter;
    }

    public override IEnumerable<T> SortList(IEnumerable<T> listToSort)
    {
        return listToSort;
    }

    public override IEnumerable<T> LimitList(IEnumerable<T> listToLimit)
    {
        // Take returns fewer items if fewer exist: 3 items with a cap of 10 yield all 3. A cap of
        // zero or less yields none.
        return ApplyMaxRange ? listToLimit.Take(MaxRangeValue) : listToLimit;
    }

    #endregion
}

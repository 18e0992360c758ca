/*
 * Contracts for list rules that filter, sort and limit a sequence. Each method takes a sequence
 * and returns one, in an untyped object form and in a typed generic form.
 */
using System.Collections;
using System.Collections.Generic;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace Studio2.Scripts.FilteredEventLists
{
    public interface IFilteredEventListRule
    {
        IEnumerable<object> FilterList(IEnumerable<object> listToFilter);
        IEnumerable<object> SortList(IEnumerable<object> listToSort);
        IEnumerable<object> LimitList(IEnumerable<object> listToLimit);
    }

    /// <summary>
    /// The generic interface hides the object-based methods with typed ones through new, so an
    /// implementer must provide both sets of three. A caller that holds only the non-generic type
    /// reaches the object versions.
    /// </summary>
    public interface IFilteredEventListRule<T> : IFilteredEventListRule
    {
        new IEnumerable<T> FilterList(IEnumerable<T> listToFilter);
        new IEnumerable<T> SortList(IEnumerable<T> listToSort);
        new IEnumerable<T> LimitList(IEnumerable<T> listToLimit);
    }
}

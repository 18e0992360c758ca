/*
 * Filters and sorts scene outliner items for a single folder section. FilterList keeps
 * interactable items that either cannot be placed in a folder or whose current folder is the one
 * given to SetParentFolder, SortList orders by name in either direction, and LimitList passes the
 * items through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Extensions;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Helpers;
using Studio2.Scripts.Views.DashboardView.UI;


namespace Assets.Studio2.Scripts.FilteredEventLists.Rules
{
    public class SceneOutlinerEntryRule : FilteredEventListRule<ISceneOutlinerItem>, IHasSorting
    {
        public SortingOption  Sorting { get; private set; } = new(SortingTypes.ByName, true);

        /// <summary>
        /// Null until SetParentFolder is called; until then only folder-supporting items whose
        /// current folder is also null pass the filter.
        /// </summary>
        private ISceneOutlinerFolder _parentFolder;
        
        public void SetParentFolder(ISceneOutlinerFolder folder)
        {
            _parentFolder = folder;
        }

        public void SetSortingOption(SortingOption sortingOption)
        {
            Sorting = sortingOption;
        }

        public override IEnumerable<ISceneOutlinerItem> FilterList(IEnumerable<ISceneOutlinerItem> listToFilter)
        {
            return listToFilter.Where(x => x.IsInteractable && (!(x is ISupportsFolder supportsFolder) || supportsFolder.CurrentFolder == _parentFolder));
        }

        public override IEnumerable<ISceneOutlinerItem> LimitList(IEnumerable<ISceneOutlinerItem> listToLimit)
        {
            return listToLimit;
        }

        public override IEnumerable<ISceneOutlinerItem> SortList(IEnumerable<ISceneOutlinerItem> listToSort)
        {
            if (Sorting.SortingType == SortingTypes.ByName)
            {
                // OfType casts the helper's result back to ISceneOutlinerItem and drops any
                // element that is not one.
                return Sorting.IsDescending
                    ? FilterListHelper.AlphanumericSortDescending(listToSort).OfType<ISceneOutlinerItem>()
                    : FilterListHelper.AlphanumericSortAscending(listToSort).OfType<ISceneOutlinerItem>();
            }

            // Every sorting type other than by-name throws here, so SetSortingOption should only
            // be given by-name options for this rule.
            throw new NotImplementedException($"Sorting with type {Sorting.SortingType} is not supported in the scene outliner sections");
        }
       
    }
}

using Studio2.Scripts.FilteredEventLists;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models {
    /// <summary>
    /// An object that can instantiate an entry from a data source
    /// and manage the instance look up table
    /// </summary>
    public interface IGenericInstancer {
        IFilteredEventListRule FilterRule { get; }

        /// <summary>
        /// Creates a local reference to the provided data source
        /// </summary>
        void SetDataSource(IReadOnlyEventList newDatasource);
        void SetFilterRule(IFilteredEventListRule filteredEventListRuleObject);
        /// <summary>
        /// Filtering is a separate call from SetDataSource and SetFilterRule, so call it after
        /// changing either.
        /// </summary>
        void FilterDataSource();
    }
}

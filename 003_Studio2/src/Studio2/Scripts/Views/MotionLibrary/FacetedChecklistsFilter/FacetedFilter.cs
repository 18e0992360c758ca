using System.Collections.Generic;
using Entities.Abstractions.Generics;
using JalvorixSession.models;

namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
    /// <summary>One facet of the library search (a category of filters) with the values it offers.</summary>
    public class FacetedFilter
    {
        /// <summary>Search facet names as the library shows them.</summary>
        public static readonly Dictionary<string, string> filterNameToNiceName = new Dictionary<string, string>
        {
            { "categories", "Categories" },
            { "publisher", "Publisher" },
            { "publisher_name", "Publisher" },
            { "gender", "Gender" },
            { "tags", "Tags" },
            { "motion_type", "Motion type" },
        };

        /// <summary>
        /// The raw facet name the search uses.
        /// </summary>
        public string filterName { get; }
        /// <summary>
        /// Falls back to the raw name: "motion_type" gives "Motion type", and an unlisted "foo"
        /// stays "foo". "publisher" and "publisher_name" both show as "Publisher".
        /// </summary>
        public string niceName => filterNameToNiceName.TryGetValue(filterName, out string nice) ? nice : filterName;
        public EventList<IMotionLibrarySearchParameter> parameters { get; }

        public FacetedFilter(string filterName, EventList<IMotionLibrarySearchParameter> parameters)
        {
            this.filterName = filterName;
            this.parameters = parameters;
        }
    }
}

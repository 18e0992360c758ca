/*
 * Carries event data for a filters update: selected parameter names keyed by category, the library
 * type, and whether the facet should collapse.
 */
using System;
using System.Collections.Generic;
using TeamSearch.models;

namespace Studio2.Scripts.Views.LibraryView.LibraryUiManagerSubcomponents
{
    public class FiltersUpdatedArgs : EventArgs
    {
        public readonly Dictionary<string, List<string>> filters;
        public readonly JalvorixSession.LibraryType libraryType;
        /// <summary>
        /// The search controller sets this true when the filters came back from a search rather
        /// than from a manual toggle.
        /// </summary>
        public readonly bool collapseFacet;
        
        public FiltersUpdatedArgs(Dictionary<string, List<string>> filters, JalvorixSession.LibraryType libraryType, bool collapseFacet)
        {
            this.filters = filters;
            this.libraryType = libraryType;
            this.collapseFacet = collapseFacet;
        }
    }
}

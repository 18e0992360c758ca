/*
 * Immutable event data for one toggle request: the facet value, the state asked for, and the
 * category entry that raised it, so a handler can reach that entry directly rather than having to
 * find it by the value.
 */
using System;
using JalvorixSession.models;

namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
    /// <summary>A request to turn one value of a search facet on or off.</summary>
    public class FacetedFilterToggleRequestArgs : EventArgs
    {
        public IMotionLibrarySearchParameter motionLibraryFacetParameter { get; }
        public bool isEnabled { get; }
        public FacetedFilterCategoryViewEntry filterViewElement { get; }

        public FacetedFilterToggleRequestArgs(IMotionLibrarySearchParameter motionLibraryFacetParameter, bool isEnabled, FacetedFilterCategoryViewEntry filterViewElement)
        {
            this.motionLibraryFacetParameter = motionLibraryFacetParameter;
            this.isEnabled = isEnabled;
            this.filterViewElement = filterViewElement;
        }
    }
}

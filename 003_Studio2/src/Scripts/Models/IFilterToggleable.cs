using System;

namespace Studio2.Scripts.Models {
    /// <summary>
    /// An object that can toggle an filter value
    /// </summary>
    public interface IFilterToggleable<T> {

        /// <summary>
        /// React to this event to filter the list automatically 
        /// according to the new value
        /// </summary>
        event EventHandler<ToggleActionArgs<T>> onFilterToggled;
    }
}

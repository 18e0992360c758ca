using System;

namespace Studio2.Scripts.Models {
    ///<summary>
    /// Represent an object that can be selected Generic, 
    /// can be used for any list of string options that could be selected
    ///</summary>
    public interface IEntrySelectable {

        /// <summary>
        /// on select event, listen to this event to react to user selection
        /// </summary>
        event EventHandler<object> onSelectEntryObject;

        /// <summary>
        /// Get the selection state of the object
        /// </summary>
        bool isSelected { get; }

        /// <summary>
        /// Change the selection state of the image
        /// </summary>
        void SetSelected(bool select);

        /// <summary>
        /// Get the display name (should be assigned by the implementer)
        /// </summary>
        string displayName { get; }

        /// <summary>
        /// Get selectable value(unboxed / uncasted when accessing)
        /// </summary>
        object value { get; }
    }

    ///<summary>
    /// Same as 'IEntrySelectable' but stores generic value
    ///</summary>
    public interface IEntrySelectable<T> : IEntrySelectable {

        /// <summary>
        /// Get selectable value (try to cast to T)
        /// </summary>
        T value { get; }

        /// <summary>
        /// on select event, listen to this event to react to user selection
        /// </summary>
        event EventHandler<T> onSelectEntryValue;
    }

}

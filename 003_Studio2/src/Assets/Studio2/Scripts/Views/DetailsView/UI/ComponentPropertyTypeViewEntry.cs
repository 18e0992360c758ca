/*
 * Base for typed property view entries. It holds the raw value and the read-only flag, and it
 * keeps loading a value separate from reporting a user edit.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI
{
    public abstract class ComponentPropertyTypeViewEntry : SerializedPropertyBase
    {
        public event EventHandler<object> onPropertyValueChanged;

        public object propertyValue;
        protected bool isReadOnlyBase { get; private set; }

        public virtual void Initialize(object value, bool isReadOnly)
        {
            propertyValue = value;
            isReadOnlyBase = isReadOnly;

            // Initialize raises only the refresh notification and not onPropertyValueChanged, so
            // values loaded from the model are never sent back as edits.
            RaiseOnValueChanged();
        }

        protected void RaiseEventPropertyValueChange(object newValue)
        {
            onPropertyValueChanged?.Invoke(this, newValue);
        }

        protected void RaiseEventUpdateUIAndProperty(object newValue)
        {
            RaiseEventPropertyValueChange(newValue);
            RaiseOnValueChanged();
        }
    }

    public class ComponentPropertyTypeViewEntry<T> : ComponentPropertyTypeViewEntry
    {
        /// <summary>
        /// The cast throws InvalidCastException if the stored object is not a T. For a value type
        /// T, it also throws when propertyValue is null.
        /// </summary>
        public T propertyValueT => (T)propertyValue;
    }
}

/*
 * Turns a member found by reflection into UnityEvent calls. The base class's Awake calls
 * ResolveObject, which builds the reader and subscribes to the owner's change event. OnEnable
 * pushes the current value, later owner changes push it again while the component is active, and
 * OnDestroy removes the subscription.
 */
using System;
using System.Reflection;
using UnityEngine.Events;

namespace Studio2.Scripts.UI
{
    /// <summary>Reads the bound property when enabled and whenever its owner raises onValueChanged, and hands the
    /// value, as <see cref="propertyType"/>, to the matching UnityEvents.</summary>
    public class UIPropertyBehaviour : UIPropertyBehaviourBase
    {
        public PropertyType propertyType;
        public UnityEvent<bool> OnReadValueAsBool = new UnityEvent<bool>();
        public UnityEvent<bool> OnReadValueAsInverseBool = new UnityEvent<bool>();
        public UnityEvent<int> OnReadValueAsInt = new UnityEvent<int>();
        public UnityEvent<string> OnReadValueAsString = new UnityEvent<string>();

        private Func<object> _read;
        private ISerializedProperty _owner;

        protected override void ResolveObject()
        {
            // NonPublic lets private members declared on the object's own type be bound; private
            // members of its base classes are not returned by GetType() lookups.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            Type type = serializedPropertyObject.GetType();
            object target = serializedPropertyObject;
            PropertyInfo property = type.GetProperty(path, flags);
            // A property of that name wins over a field; if neither exists, _read stays null and
            // ReadValue does nothing.
            FieldInfo field = property == null ? type.GetField(path, flags) : null;
            if (property == null && field == null) return;
            // The lambda captures the member and the object rather than a value, so each read
            // returns the live value.
            _read = () => property != null ? property.GetValue(target) : field.GetValue(target);
            // The owner is the same object seen as ISerializedProperty; if it isn't one, the value
            // is read only on enable.
            _owner = GetSerializedPropertyObject();
            if (_owner != null) _owner.onValueChanged += OnOwnerValueChanged;
        }

        protected virtual void OnEnable()
        {
            ReadValue();
        }

        protected virtual void OnDestroy()
        {
            if (_owner != null) _owner.onValueChanged -= OnOwnerValueChanged;
        }

        private void OnOwnerValueChanged(object sender, EventArgs e)
        {
            // Disabled components skip the read, and OnEnable reads again when they return, so no
            // change is missed.
            if (isActiveAndEnabled) ReadValue();
        }

        public void ReadValue()
        {
            if (_read == null) return;
            object value = _read();
            switch (propertyType)
            {
                case PropertyType.Bool:
                    // Anything that isn't a bool, null included, reads as false, so the inverse
                    // event then gets true.
                    bool b = value is bool v && v;
                    OnReadValueAsBool.Invoke(b);
                    OnReadValueAsInverseBool.Invoke(!b);
                    break;
                case PropertyType.Int:
                    // Null becomes 0. Convert.ToInt32 rounds floating values to the nearest
                    // integer and throws for strings that aren't numbers.
                    OnReadValueAsInt.Invoke(value == null ? 0 : Convert.ToInt32(value));
                    break;
                case PropertyType.String:
                    OnReadValueAsString.Invoke(value?.ToString());
                    break;
            }
        }
    }
}

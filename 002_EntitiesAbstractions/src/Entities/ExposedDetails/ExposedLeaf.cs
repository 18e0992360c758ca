using System;
using System.Reflection;

namespace Entities.ExposedDetails {
    /// <summary>An editable value: a field or property of its owner, set through the property's own setter so the
    /// owner reports the change.</summary>
    public class ExposedLeaf : BaseExposedDetail {
        private readonly object _owner;
        private readonly MemberInfo _member;

        public ExposedLeaf(object owner, MemberInfo member, ExposedPropertyType propertyType) : base(member.Name, propertyType) {
            _owner = owner;
            _member = member;
        }

        public object owner => _owner;

        public Type valueType => _member is PropertyInfo p ? p.PropertyType : ((FieldInfo)_member).FieldType;

        public override object GetValue() => _member is PropertyInfo p ? p.GetValue(_owner) : ((FieldInfo)_member).GetValue(_owner);

        public override bool IsReadOnly() => _member is PropertyInfo p ? p.SetMethod?.IsPublic != true : ((FieldInfo)_member).IsInitOnly;

        /// <summary>Sets the value, converting numbers and enum names to the member's type.</summary>
        public void SetValue(object value) {
            if (IsReadOnly())
                throw new InvalidOperationException($"{GetFriendlyName()} is read-only.");
            var type = valueType;
            if (value != null && !type.IsInstanceOfType(value))
                value = type.IsEnum ? Enum.Parse(type, value.ToString()) : Convert.ChangeType(value, type);
            if (_member is PropertyInfo property)
                property.SetValue(_owner, value);
            else
                ((FieldInfo)_member).SetValue(_owner, value);
        }
    }
}

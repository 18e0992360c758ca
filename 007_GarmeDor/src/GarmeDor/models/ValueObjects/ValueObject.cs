using System;

namespace GarmeDor.models.ValueObjects
{
	/// <summary>An id that is a plain string: equal by type and value, written and read as that string.</summary>
	public abstract class ValueObject : IEquatable<ValueObject>
	{
		public string Value { get; }

		protected ValueObject(string value)
		{
			Value = value;
		}

		public bool Equals(ValueObject other) => other is not null && other.GetType() == GetType() && other.Value == Value;

		public override bool Equals(object obj) => Equals(obj as ValueObject);

		public override int GetHashCode() => HashCode.Combine(GetType(), Value);

		public override string ToString() => Value;

		public static bool operator ==(ValueObject a, ValueObject b) => a is null ? b is null : a.Equals(b);

		public static bool operator !=(ValueObject a, ValueObject b) => !(a == b);
	}
}

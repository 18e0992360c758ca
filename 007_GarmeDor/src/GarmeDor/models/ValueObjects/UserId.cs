/*
 * User id wrapper; FromString returns null for null input and a new instance otherwise.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class UserId : ValueObject
	{
		private UserId(string value) : base(value)
		{
		}

		public static UserId FromString(string value) => value == null ? null : new UserId(value);
	}
}

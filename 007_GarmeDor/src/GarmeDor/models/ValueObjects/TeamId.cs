/*
 * Team id wrapper created through FromString; a null string yields null rather than an instance.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class TeamId : ValueObject
	{
		private TeamId(string value) : base(value)
		{
		}

		public static TeamId FromString(string value) => value == null ? null : new TeamId(value);
	}
}

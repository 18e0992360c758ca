/*
 * Project id wrapper built only through FromString, which returns null for a null string.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class ProjectId : ValueObject
	{
		private ProjectId(string value) : base(value)
		{
		}

		public static ProjectId FromString(string value) => value == null ? null : new ProjectId(value);
	}
}

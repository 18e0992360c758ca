/*
 * Scene id wrapper; its private constructor forces FromString, which maps null to null.
 */
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	[JsonConverter(typeof(ValueObjectJsonConverter))]
	public sealed class SceneId : ValueObject
	{
		private SceneId(string value) : base(value)
		{
		}

		public static SceneId FromString(string value) => value == null ? null : new SceneId(value);
	}
}

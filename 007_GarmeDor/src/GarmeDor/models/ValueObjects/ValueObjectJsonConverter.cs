using System;
using Newtonsoft.Json;

namespace GarmeDor.models.ValueObjects
{
	/// <summary>Writes an id as its string and reads it back through the type's static FromString.</summary>
	public class ValueObjectJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) => typeof(ValueObject).IsAssignableFrom(objectType);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			return objectType.GetMethod("FromString").Invoke(null, new object[] { Convert.ToString(reader.Value) });
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((ValueObject)value).Value);
		}
	}
}

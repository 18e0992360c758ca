using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GarmeDorUtil
{
	/// <summary>Reads a timestamp sent as epoch seconds, epoch milliseconds or an ISO date (as a number or a string)
	/// into epoch milliseconds; writes epoch milliseconds.</summary>
	public class TimestampConverter : JsonConverter
	{
		// Epoch seconds stay below this until the year 5138; epoch milliseconds are above it after 1973.
		private const long SECONDS_LIMIT = 100_000_000_000;

		public override bool CanConvert(Type objectType) => objectType == typeof(long) || objectType == typeof(long?);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case JsonToken.Null:
					return objectType == typeof(long?) ? null : (object)0L;
				case JsonToken.Integer:
				case JsonToken.Float:
					return FromNumber(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
				case JsonToken.Date:
					return ToMilliseconds(reader.Value is DateTimeOffset o ? o : new DateTimeOffset(((DateTime)reader.Value).ToUniversalTime()));
				case JsonToken.String:
					var text = (string)reader.Value;
					if (string.IsNullOrEmpty(text))
						return objectType == typeof(long?) ? null : (object)0L;
					if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
						return FromNumber(number);
					return ToMilliseconds(DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal));
				default:
					throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a timestamp");
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value);
		}

		private static long FromNumber(double value) =>
			Math.Abs(value) < SECONDS_LIMIT ? (long)(value * 1000) : (long)value;

		private static long ToMilliseconds(DateTimeOffset date) => date.ToUnixTimeMilliseconds();
	}
}

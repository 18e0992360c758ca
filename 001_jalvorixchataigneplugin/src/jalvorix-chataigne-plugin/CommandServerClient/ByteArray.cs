/*
 * Turns a JSON value that arrives as text or as bytes into one ByteArray shape for Newtonsoft.Json
 * reads. The converter only reads, and any write throws.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;

namespace Jalvorix.CommandServerClient {
    public class ByteArray {
        public byte[] Raw { get; set; }
        public string Str { get; set; }
    }

    public class ByteArrayConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) {
            // A JSON string keeps both forms: Raw holds its UTF-8 bytes and Str holds the text, so
            // "hé" gives three bytes.
            if (reader.ValueType == typeof(string)) {
                var str = (string)reader.Value;
                return new ByteArray { Raw = Encoding.UTF8.GetBytes(str), Str = str };
            }

            if (reader.ValueType == typeof(byte[])) {
                // Binary tokens leave Str null, so callers cannot count on Str being set.
                return new ByteArray { Raw = (byte[])reader.Value };
            }

            if (reader.ValueType == typeof(ByteArray)) return (ByteArray)reader.Value;

            // Any other token, such as a number, a boolean or a JSON null, ends up here and
            // throws.
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType) {
            return objectType == typeof(ByteArray);
        }
    }
}

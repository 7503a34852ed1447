/*
 * Applies only to bool members and accepts several server encodings on read.
 */
using System;
using Newtonsoft.Json;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// The server's booleans: written as 1/0; read from 1/0, "1"/"0" or true/false.
    /// </summary>
    public class ServerBoolConvert : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Boolean:
                    return (bool)reader.Value;
                case JsonToken.Integer:
                    // Any non-zero integer counts as true, for example 2 or -1.
                    return Convert.ToInt64(reader.Value) != 0;
                case JsonToken.String:
                    string text = (string)reader.Value;
                    // Only "1" and "true" in any letter case are true; "0", "yes" and an empty
                    // string are false.
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                default:
                    // Null, floats and every other token read as false rather than throwing.
                    return false;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Always writes a number, so a value read from "true" goes back out as 1.
            writer.WriteValue((bool)value ? 1 : 0);
        }
    }
}

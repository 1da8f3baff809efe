using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// Writes a byte array that holds UTF-8 text as a JSON string, and reads it back.
    /// </summary>
    public class ByteArrayToUtf8Converter : JsonConverter<byte[]>
    {
        public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return Encoding.UTF8.GetBytes(reader.GetString() ?? string.Empty);
        }

        public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(Encoding.UTF8.GetString(value ?? []));
        }
    }
}

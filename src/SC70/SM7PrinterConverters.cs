/*
 * Converts SC70 printer items and lists to and from JSON with System.Text.Json. The list converter
 * hands its item array back to the serializer, which uses the item converter wherever that
 * converter is registered.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SC70
{
    /// <summary>
    /// Same JSON shape as the SC2 printer item converter: {"name","id","dev","desc","pid"}.
    /// </summary>
    public class PrinterItemConverter : JsonConverter<SM7PRINTERITEM>
    {
        public override SM7PRINTERITEM Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Every property is required: a missing one throws KeyNotFoundException, and a value
            // of the wrong JSON type throws InvalidOperationException. A JSON null string gives
            // null.
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;

            return new SM7PRINTERITEM
            {
                name = root.GetProperty("name").GetString(),
                id = root.GetProperty("id").GetString(),
                dev = root.GetProperty("dev").GetString(),
                desc = root.GetProperty("desc").GetString(),
                pid = root.GetProperty("pid").GetInt32()
            };
        }

        public override void Write(Utf8JsonWriter writer, SM7PRINTERITEM value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString("name", value.name);
            writer.WriteString("id", value.id);
            writer.WriteString("dev", value.dev);
            writer.WriteString("desc", value.desc);
            writer.WriteNumber("pid", value.pid);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Same JSON shape as the SC2 printer list converter: {"n":..,"item":[...]}.
    /// </summary>
    public class PrinterListConverter : JsonConverter<SM7PRINTERLIST>
    {
        public override SM7PRINTERLIST Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;

            return new SM7PRINTERLIST
            {
                n = root.GetProperty("n").GetInt32(),
                item = JsonSerializer.Deserialize<SM7PRINTERITEM[]>(root.GetProperty("item"))
            };
        }

        public override void Write(Utf8JsonWriter writer, SM7PRINTERLIST value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Write also writes n unchanged, and it passes its own options on, so the items get
            // the caller's converters.
            writer.WriteNumber("n", value.n);
            writer.WritePropertyName("item");
            JsonSerializer.Serialize(writer, value.item, options);
            writer.WriteEndObject();
        }
    }
}

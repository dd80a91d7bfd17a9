/*
 * Reads typed values from System.Text.Json nodes and elements. A null root, a missing property or
 * a JSON null gives the caller's default, while the Required readers throw a FormatException
 * naming the context and property instead. Integer and hex readers parse the node's text with the
 * invariant culture, so a quoted "12" and a bare 12 both read as 12. The two JsonElement readers
 * accept a number or a boolean and turn it into an int or a byte.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelriRio.Infrastructure;

public static class JsonValueReader
{
    /// <summary>
    /// Returns defaultValue when root is null or the property is absent or JSON null, because the
    /// indexer returns null for it. A present property is never replaced by the default.
    /// </summary>
    public static string ReadString(JsonNode? root, string propertyName, string defaultValue = "")
    {
        JsonNode? value = root == null ? null : root[propertyName];
        return value == null ? defaultValue : value.ToString();
    }

    public static string ReadRequiredString(JsonNode? root, string propertyName, string context = "JSON")
    {
        JsonNode? value = root == null ? null : root[propertyName];
        if (value == null)
            throw new FormatException(context + " is missing " + propertyName + ".");

        return value.ToString();
    }

    public static bool ReadBool(JsonNode? root, string propertyName, bool defaultValue = false)
    {
        JsonNode? value = root == null ? null : root[propertyName];
        // Uses the node's explicit bool conversion rather than parsing its text, so it does not
        // take the string path the integer readers use.
        return value == null ? defaultValue : (bool)value;
    }

    public static int ReadInt(JsonNode? root, string propertyName, int defaultValue = 0)
    {
        // Passes propertyName as the value name so a parse failure names the property, e.g. "count
        // must be an integer."
        return ReadInt(root == null ? null : root[propertyName], defaultValue, propertyName);
    }

    public static int ReadInt(JsonNode? value, int defaultValue = 0, string valueName = "JSON value")
    {
        if (value == null)
            return defaultValue;

        string text = value.ToString();
        // An empty string such as "" counts as absent and yields the default; text like "abc"
        // falls through to the exception.
        if (text.Length == 0)
            return defaultValue;

        int result;
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            return result;

        throw new FormatException(valueName + " must be an integer.");
    }

    public static int ReadRequiredInt(JsonNode? root, string propertyName, string context = "JSON")
    {
        JsonNode? value = root == null ? null : root[propertyName];
        if (value == null)
            throw new FormatException(context + " is missing " + propertyName + ".");

        int result;
        // Unlike ReadInt, an empty string is not treated as absent: TryParse fails and the method
        // throws.
        if (int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            return result;

        throw new FormatException(propertyName + " must be an integer.");
    }

    public static uint ReadHexUInt(JsonNode? root, string propertyName, uint defaultValue = 0)
    {
        JsonNode? value = root == null ? null : root[propertyName];
        if (value == null)
            return defaultValue;

        uint result;
        // HexNumber takes bare hex digits only, so "1F" gives 31, while "0x1F" or any other bad
        // text quietly returns defaultValue instead of throwing.
        if (!uint.TryParse(value.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
            return defaultValue;

        return result;
    }

    public static int ReadBoolAsInt(JsonElement element)
    {
        if (element.ValueKind == JsonValueKind.Number)
            return element.GetInt32();

        return element.ValueKind == JsonValueKind.True ? 1 : 0;
    }

    public static byte ReadBoolAsByte(JsonElement element)
    {
        // GetByte throws for numbers outside 0 to 255, e.g. 300.
        if (element.ValueKind == JsonValueKind.Number)
            return element.GetByte();

        return element.ValueKind == JsonValueKind.True ? (byte)1 : (byte)0;
    }
}

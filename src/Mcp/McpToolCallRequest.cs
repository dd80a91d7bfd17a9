/*
 * Turns the raw text of an MCP tools/call request into an object with get-only properties for the
 * id, method, tool name, arguments, positional SDK arguments and the confirmed flag. Parse throws
 * ArgumentException, FormatException, JsonException or InvalidOperationException for input it
 * cannot use, while TryReadId recovers just the id for error replies. JSON nodes taken from the
 * input are copied, so the object shares no nodes with the parsed document, and WithToolName
 * yields a copy with only the tool name replaced.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelriRio.Mcp;

public sealed class McpToolCallRequest
{
    private McpToolCallRequest(JsonNode? id, string method, string toolName, JsonObject arguments, JsonArray sdkArguments, bool confirmed)
    {
        Id = id;
        Method = method ?? string.Empty;
        ToolName = toolName ?? string.Empty;
        Arguments = arguments ?? new JsonObject();
        SdkArguments = sdkArguments ?? new JsonArray();
        Confirmed = confirmed;
    }

    /// <summary>
    /// Null both when id is missing and when it is JSON null, so HasId treats the two alike.
    /// </summary>
    public JsonNode? Id { get; }

    public bool HasId
    {
        get { return Id != null; }
    }

    public string Method { get; }

    public string ToolName { get; }

    public JsonObject Arguments { get; }

    public JsonArray SdkArguments { get; }

    public bool Confirmed { get; }

    /// <summary>
    /// Integer form of the id for the SDK request: 7 or "7" give 7, while 7.5, "abc" or a missing
    /// id give 0.
    /// </summary>
    public int NumericRequestId
    {
        get { return TryReadNumericId(Id); }
    }

    /// <summary>
    /// The handler uses this to adopt the registry's spelling of the tool name.
    /// </summary>
    public McpToolCallRequest WithToolName(string toolName)
    {
        return new McpToolCallRequest(Id, Method, toolName, Arguments, SdkArguments, Confirmed);
    }

    public static McpToolCallRequest Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentException("MCP request JSON is required.", nameof(json));
        }

        // An array, number or other non-object root becomes null here and is rejected.
        JsonObject? root = JsonNode.Parse(json) as JsonObject;
        if (root == null)
        {
            throw new FormatException("MCP request must be a JSON object.");
        }

        JsonNode? id = CloneNode(root["id"]);
        // method and name are required but not type-checked: a number such as 5 is read as the
        // text "5".
        string method = ReadRequiredString(root, "method");
        JsonObject? paramsObj = root["params"] as JsonObject;
        if (paramsObj == null)
        {
            throw new FormatException("MCP request params must be a JSON object.");
        }

        string toolName = ReadRequiredString(paramsObj, "name");
        // arguments is optional; when it is absent or not an object, args and confirmed fall back
        // to an empty array and false.
        JsonObject? arguments = paramsObj["arguments"] as JsonObject;
        JsonObject argumentsClone = arguments == null ? new JsonObject() : CloneNode(arguments)!.AsObject();
        JsonArray sdkArguments = ReadSdkArguments(arguments);
        bool confirmed = ReadBool(arguments, "confirmed");

        return new McpToolCallRequest(id, method, toolName, argumentsClone, sdkArguments, confirmed);
    }

    public static JsonNode? TryReadId(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            JsonObject? root = JsonNode.Parse(json) as JsonObject;
            return root == null ? null : CloneNode(root["id"]);
        }
        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is JsonException || ex is InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Positional arguments come from arguments.args; anything but a JSON array yields an empty
    /// array, and each item is copied, JSON nulls included.
    /// </summary>
    private static JsonArray ReadSdkArguments(JsonObject? arguments)
    {
        if (arguments == null)
        {
            return new JsonArray();
        }

        JsonArray? array = arguments["args"] as JsonArray;
        if (array == null)
        {
            return new JsonArray();
        }

        JsonArray clone = new();
        foreach (JsonNode? item in array)
        {
            clone.Add(CloneNode(item));
        }

        return clone;
    }

    private static bool ReadBool(JsonObject? arguments, string propertyName)
    {
        if (arguments == null || arguments[propertyName] == null)
        {
            return false;
        }

        JsonNode? node = arguments[propertyName];
        // A confirmed value that is not a JSON boolean throws InvalidOperationException, which
        // McpToolCallHandler.Handle turns into a -32600 response.
        return (bool)node!;
    }

    private static string ReadRequiredString(JsonObject obj, string propertyName)
    {
        JsonNode? node = obj[propertyName];
        if (node == null)
        {
            throw new FormatException("MCP request is missing " + propertyName + ".");
        }

        return node.ToString();
    }

    private static int TryReadNumericId(JsonNode? id)
    {
        if (id == null)
        {
            return 0;
        }

        return int.TryParse(id.ToString(), out int value) ? value : 0;
    }

    private static JsonNode? CloneNode(JsonNode? node)
    {
        return node == null ? null : JsonNode.Parse(node.ToJsonString());
    }
}

/*
 * Holds the outcome of one tool call and turns it into a JSON object with a one-element text
 * content array, a structuredContent copy and, only on error, an isError flag.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelriRio.Mcp
{
    public sealed class McpCallToolResult
    {
        public McpCallToolResult(bool isError, string text, JsonObject structuredContent)
        {
            IsError = isError;
            // A null text becomes empty, so the text field is always a string.
            Text = text ?? string.Empty;
            StructuredContent = structuredContent
                ?? throw new ArgumentNullException("structuredContent");
        }

        public bool IsError
        {
            get;
        }

        public string Text
        {
            get;
        }

        public JsonObject StructuredContent
        {
            get;
        }

        public string ToJson()
        {
            JsonObject result = new JsonObject();
            result.Add("content", new JsonArray(new JsonObject
            {
                { "type", "text" },
                { "text", Text }
            }));
            // Adding a re-parsed copy means StructuredContent never gains a parent, so ToJson can
            // run more than once.
            result.Add(
                "structuredContent",
                JsonNode.Parse(StructuredContent.ToJsonString()));
            if (IsError)
                result.Add("isError", true);

            return JsonSerializer.Serialize(result);
        }
    }
}

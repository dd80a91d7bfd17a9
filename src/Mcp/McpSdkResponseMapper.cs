/*
 * Turns an SDK response envelope into a tool-call result made of an error flag, a short text and a
 * structured JSON object. The JSON object carries the header, response id, message and one entry
 * per result. BuildText picks the text, and FormatErrorCode renders each result's code.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using TelriRio.Protocol;

namespace TelriRio.Mcp;

/// <summary>
/// Converts SDK response envelopes into MCP tool call results.
/// </summary>
public sealed class McpSdkResponseMapper
{
    /// <summary>
    /// Maps one SDK response envelope into an MCP tool-call result.
    /// </summary>
    public McpCallToolResult Map(SdkResponseEnvelope response)
    {
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }

        // One failed result marks the whole call as an error, and an empty Results list yields
        // false.
        var isError = response.Results.Any(result => !result.Success);
        var functions = new JsonArray();

        foreach (var result in response.Results)
        {
            functions.Add(new JsonObject
            {
                ["id"] = result.Id,
                ["success"] = result.Success,
                ["func_name"] = result.FunctionName,
                ["data"] = result.Data,
                ["error_code"] = FormatErrorCode(result.ErrorCode)
            });
        }

        var structured = new JsonObject
        {
            ["header"] = response.Header,
            ["response_id"] = JsonValue.Create(response.ResponseId),
            ["msg"] = response.Message,
            ["functions"] = functions
        };

        return new McpCallToolResult(isError, BuildText(response, isError), structured);
    }

    private static string BuildText(SdkResponseEnvelope response, bool isError)
    {
        var lastResult = response.Results.LastOrDefault();

        // The message takes precedence over result data, even when isError is true.
        if (!string.IsNullOrWhiteSpace(response.Message))
        {
            return response.Message;
        }

        // Only the last result's data is considered, so data from earlier results never reaches
        // the text.
        if (lastResult != null && !string.IsNullOrWhiteSpace(lastResult.Data))
        {
            return lastResult.Data;
        }

        return isError ? "SDK command failed." : "SDK command succeeded.";
    }

    private static string FormatErrorCode(uint errorCode)
    {
        // Renders uppercase hex without padding; for example, 255 becomes "FF" and 0 becomes "0".
        return errorCode.ToString("X");
    }
}

/*
 * Answers one MCP JSON-RPC tools/call request string with a serialized JSON-RPC response string.
 * Handle parses the text through McpToolCallRequest and rejects unsupported methods and missing
 * ids. It then takes one of three paths: a local error-code lookup by reflection over protocol
 * constants, a workflow run by McpToolWorkflowHandler, or a single SDK request built by
 * McpSdkRequestMapper, run through the caller's execute delegate and mapped back by
 * McpSdkResponseMapper. Calls whose safety is RequiresConfirmation stop with an explanatory tool
 * result unless the arguments carry confirmed=true. Every response is built by two static helpers
 * that copy the request id into a fresh JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using TelriRio.Protocol;

namespace TelriRio.Mcp;

public sealed class McpToolCallHandler
{
    private readonly McpSdkRequestMapper requestMapper;
    private readonly McpSdkResponseMapper responseMapper;
    /// <summary>
    /// Built from the same two mapper instances this handler holds, so workflow and single-call
    /// paths use one registry view.
    /// </summary>
    private readonly McpToolWorkflowHandler workflowHandler;

    public McpToolCallHandler(McpSdkRequestMapper requestMapper, McpSdkResponseMapper responseMapper)
    {
        this.requestMapper = requestMapper ?? throw new ArgumentNullException(nameof(requestMapper));
        this.responseMapper = responseMapper ?? throw new ArgumentNullException(nameof(responseMapper));
        workflowHandler = new McpToolWorkflowHandler(this.requestMapper, this.responseMapper);
    }

    /// <summary>
    /// Bad JSON, an unsupported method, a missing id and InvalidOperationException from tool
    /// resolution or argument building become JSON-RPC error responses. Other exceptions, including
    /// any thrown by execute or by the response mapper, propagate to the caller.
    /// </summary>
    public string Handle(string json, Func<McpSdkRequest, SdkResponseEnvelope> execute)
    {
        if (execute == null)
        {
            throw new ArgumentNullException(nameof(execute));
        }

        McpToolCallRequest request;
        McpSdkRequest sdkRequest;
        try
        {
            request = McpToolCallRequest.Parse(json);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is JsonException || ex is InvalidOperationException)
        {
            // Parsing failed, so the id is re-read on a best-effort basis; TryReadId yields null
            // when the text is not a JSON object, giving an error with a null id. -32600 is the
            // JSON-RPC invalid-request code.
            return CreateErrorResponse(McpToolCallRequest.TryReadId(json), -32600, ex.Message);
        }

        // The method is checked before the id, so a request without an id for some other method
        // still gets -32601 (method not found), with a null id.
        if (!string.Equals(request.Method, "tools/call", StringComparison.Ordinal))
        {
            return CreateErrorResponse(request.Id, -32601, "Unsupported MCP method: " + request.Method);
        }

        if (!request.HasId)
        {
            return CreateErrorResponse(null, -32600, "MCP tools/call request id is required.");
        }

        try
        {
            // Answered locally before any registry lookup, so this tool never reaches execute or
            // the workflow handler even though the registry marks it as a workflow; a bad
            // errorCode raises InvalidOperationException and ends as -32602.
            if (string.Equals(request.ToolName, "smart_describe_error_code", StringComparison.OrdinalIgnoreCase))
            {
                return CreateResultResponse(request.Id, DescribeErrorCode(request.Arguments));
            }

            // The registry ignores case but workflows dispatch on the exact name, so the
            // registered spelling is used from here on.
            request = request.WithToolName(requestMapper.GetToolName(request.ToolName));
            if (requestMapper.IsWorkflow(request.ToolName))
            {
                // Workflows check confirmation against the registry's safety for the tool, since
                // they have no single SDK request to carry it.
                McpToolSafety workflowSafety = requestMapper.GetSafety(request.ToolName);
                if (workflowSafety == McpToolSafety.RequiresConfirmation && !request.Confirmed)
                {
                    // A missing confirmation is reported as a normal tool result, not a JSON-RPC
                    // error, with a payload naming the tool and its safety level.
                    McpCallToolResult confirmationResult = new(
                        true,
                        "MCP workflow requires confirmation: " + request.ToolName,
                        new JsonObject
                        {
                            ["tool"] = request.ToolName,
                            ["safety"] = workflowSafety.ToString(),
                            ["requires_confirmation"] = true
                        });
                    return CreateResultResponse(request.Id, confirmationResult);
                }

                McpCallToolResult result = workflowHandler.Handle(request, execute);
                return CreateResultResponse(request.Id, result);
            }
        }
        catch (InvalidOperationException ex)
        {
            // Any InvalidOperationException from tool-name resolution, workflow selection or the
            // workflow itself is reported with -32602, the JSON-RPC invalid-params code.
            return CreateErrorResponse(request.Id, -32602, ex.Message);
        }

        try
        {
            // Non-workflow tools become one SDK request; the numeric id passed along is 0 when the
            // JSON-RPC id is not an integer.
            sdkRequest = requestMapper.BuildTargetedRequest(
                request.ToolName,
                request.SdkArguments,
                request.NumericRequestId);
        }
        catch (InvalidOperationException ex)
        {
            return CreateErrorResponse(request.Id, -32602, ex.Message);
        }

        // This check runs after the request is built and before execute, so an unconfirmed call
        // never reaches the delegate.
        if (sdkRequest.Safety == McpToolSafety.RequiresConfirmation && !request.Confirmed)
        {
            McpCallToolResult confirmationResult = new(
                true,
                "MCP tool requires confirmation: " + request.ToolName,
                new JsonObject
                {
                    ["tool"] = request.ToolName,
                    ["safety"] = sdkRequest.Safety.ToString(),
                    ["requires_confirmation"] = true
                });
            return CreateResultResponse(request.Id, confirmationResult);
        }

        // execute is the only step that reaches the device; its envelope is translated into a tool
        // result by the response mapper.
        SdkResponseEnvelope response = execute(sdkRequest);
        McpCallToolResult mappedResult = responseMapper.Map(response);
        return CreateResultResponse(request.Id, mappedResult);
    }

    /// <summary>
    /// Builds the payload from the lookup: error_code is uppercase hex without prefix, decimal
    /// holds the same value, known tells whether any constant matched. For errorCode 31 the payload
    /// has error_code "1F" and decimal 31.
    /// </summary>
    private static McpCallToolResult DescribeErrorCode(JsonObject arguments)
    {
        uint errorCode = ReadErrorCode(arguments);
        string hexCode = errorCode.ToString("X");
        List<JsonObject> matches = LookupErrorCode(errorCode);
        JsonArray matchArray = new();
        foreach (JsonObject match in matches)
        {
            matchArray.Add(match);
        }

        JsonObject payload = new()
        {
            ["error_code"] = hexCode,
            ["decimal"] = JsonValue.Create(errorCode),
            ["known"] = matches.Count > 0,
            ["matches"] = matchArray
        };

        // When several constants share the value, only the first sorted match is summarised, while
        // all of them stay in matches.
        string summary = matches.Count == 0
            ? "Unknown SMART SDK error code: " + hexCode
            : matches[0]["name"] + " (" + matches[0]["category"] + "): " + matches[0]["description"];
        return new McpCallToolResult(false, summary, payload);
    }

    private static uint ReadErrorCode(JsonObject arguments)
    {
        // errorCode wins; error_code is read only when errorCode is absent or JSON null.
        JsonNode? valueNode = arguments?["errorCode"] ?? arguments?["error_code"];
        if (valueNode == null)
        {
            throw new InvalidOperationException("smart_describe_error_code requires errorCode or error_code.");
        }

        // Numeric JSON values are used directly. A negative number fails both reads and falls
        // through to text parsing, where "-5" parses neither as hex nor as decimal and throws.
        if (valueNode is JsonValue valueScalar)
        {
            if (valueScalar.TryGetValue<uint>(out uint unsignedValue))
            {
                return unsignedValue;
            }

            if (valueScalar.TryGetValue<int>(out int signedValue) && signedValue >= 0)
            {
                return (uint)signedValue;
            }
        }

        // Text is read as hex when it has a 0x prefix, contains a letter A to F, or is exactly
        // eight characters long, otherwise as decimal: "0x1F" and "1f" give 31, "10" gives 10,
        // "00001000" gives 4096.
        string text = valueNode.ToString().Trim();
        bool hasHexPrefix = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
        bool containsHexDigit = text.Any(ch => (ch >= 'A' && ch <= 'F') || (ch >= 'a' && ch <= 'f'));
        bool shouldParseHex = hasHexPrefix || containsHexDigit || text.Length == 8;
        if (hasHexPrefix)
        {
            text = text.Substring(2);
        }

        // Decimal is tried only after hex fails, so an eight-digit decimal string is read as hex:
        // "12345678" gives 305419896, not 12345678.
        if (shouldParseHex && uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out uint hexValue))
        {
            return hexValue;
        }

        if (uint.TryParse(text, out uint parsedDecimal))
        {
            return parsedDecimal;
        }

        throw new InvalidOperationException("Unsupported smart_describe_error_code errorCode: " + valueNode);
    }

    /// <summary>
    /// Collects every public static uint field of the listed protocol types whose value equals
    /// errorCode; fields of other types are skipped. One value may match constants in several
    /// types, and sorting by type name then field name with ordinal comparison keeps the order
    /// stable.
    /// </summary>
    private static List<JsonObject> LookupErrorCode(uint errorCode)
    {
        Type[] containerTypes =
        {
            typeof(Return),
            typeof(ErrorCode),
            typeof(ICError),
            typeof(RFError),
            typeof(AdditionalError),
            typeof(ExtendedError),
            typeof(ExclusiveError),
            typeof(SmartCardError),
            typeof(SmartCardWarning)
        };

        List<JsonObject> matches = new();
        foreach (Type containerType in containerTypes)
        {
            FieldInfo[] fields = containerType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType != typeof(uint))
                {
                    continue;
                }

                // GetValue with a null target works because only static fields were requested.
                if ((uint)field.GetValue(null) != errorCode)
                {
                    continue;
                }

                matches.Add(new JsonObject
                {
                    ["category"] = containerType.Name,
                    ["name"] = field.Name,
                    ["description"] = CreateErrorDescription(field.Name)
                });
            }
        }

        return matches
            .OrderBy(match => match["category"]!.ToString(), StringComparer.Ordinal)
            .ThenBy(match => match["name"]!.ToString(), StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// SM_F_ and SM_W_ are tested before the shorter SM_ so the whole prefix is dropped; the rest
    /// is lowercased with underscores turned to spaces, e.g. SM_F_ABC_DEF gives "abc def", and a
    /// name with no prefix is only lowercased.
    /// </summary>
    private static string CreateErrorDescription(string constantName)
    {
        string description = constantName;
        if (description.StartsWith("SM_F_", StringComparison.Ordinal))
        {
            description = description.Substring(5);
        }
        else if (description.StartsWith("SM_W_", StringComparison.Ordinal))
        {
            description = description.Substring(5);
        }
        else if (description.StartsWith("SM_", StringComparison.Ordinal))
        {
            description = description.Substring(3);
        }

        return description.ToLowerInvariant().Replace('_', ' ');
    }

    /// <summary>
    /// The tool result is serialised by its own ToJson and reparsed so it can be attached as a node
    /// inside the envelope.
    /// </summary>
    private static string CreateResultResponse(JsonNode? id, McpCallToolResult result)
    {
        JsonObject response = new()
        {
            ["jsonrpc"] = "2.0",
            ["id"] = CloneNode(id),
            ["result"] = JsonNode.Parse(result.ToJson())
        };

        return JsonSerializer.Serialize(response);
    }

    private static string CreateErrorResponse(JsonNode? id, int code, string message)
    {
        // A null message is written as an empty string and a null id as JSON null.
        JsonObject response = new()
        {
            ["jsonrpc"] = "2.0",
            ["id"] = CloneNode(id),
            ["error"] = new JsonObject
            {
                ["code"] = code,
                ["message"] = message ?? string.Empty
            }
        };

        return JsonSerializer.Serialize(response);
    }

    /// <summary>
    /// A JsonNode can belong to only one parent, so ids are copied by a serialize-and-parse round
    /// trip before being attached; attaching the original node would throw if it already had a
    /// parent.
    /// </summary>
    private static JsonNode? CloneNode(JsonNode? node)
    {
        return node == null ? null : JsonNode.Parse(node.ToJsonString());
    }
}

/*
 * Answers MCP JSON-RPC requests given as raw JSON text and returns the response as JSON text, or
 * null for notifications that must get no reply. Handle parses the request, copies its id and
 * dispatches on the method name. initialize, tools/list, tools/catalog and tools/get are answered
 * from the tool registry and from fixed schema builders in this class. tools/call is passed, as
 * the original text, to a separate call handler together with an executor delegate. Titles, input
 * schemas and output schemas are chosen by comparing tool names against fixed strings. Every
 * response is a JSON-RPC 2.0 envelope holding either a result or an error object with a standard
 * JSON-RPC error code.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

using TelriRio.Protocol;

namespace TelriRio.Mcp
{
    public sealed class McpJsonRpcHandler
    {
        /// <summary>
        /// Sent as protocolVersion by initialize. The client's requested version in params is never
        /// read, so every initialize call gets this same value back.
        /// </summary>
        public const string ProtocolVersion = "2025-06-18";

        /// <summary>
        /// Source of tool definitions for tools/list, tools/catalog and tools/get.
        /// </summary>
        private readonly McpToolRegistry registry;
        /// <summary>
        /// Built once in the constructor and reused for every tools/call. It receives the raw
        /// request text, not the parsed object, so it does its own parsing.
        /// </summary>
        private readonly McpToolCallHandler toolCallHandler;

        public McpJsonRpcHandler(McpToolRegistry registry)
        {
            // Rejecting null here means the listing and lookup paths below need no null checks on
            // the registry.
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }

            this.registry = registry;
            // The request mapper gets the same registry, so tool lookups during tools/call use the
            // same definitions as the listing methods.
            this.toolCallHandler = new McpToolCallHandler(new McpSdkRequestMapper(registry), new McpSdkResponseMapper());
        }

        /// <summary>
        /// Returns a serialized JSON-RPC response, or null when the method starts with
        /// notifications/. Parse failures and non-object roots are reported with a null id because
        /// no id could be read. execute is used only for tools/call. When it is null, a fixed
        /// not-connected reply is produced instead.
        /// </summary>
        public string Handle(string json, Func<McpSdkRequest, SdkResponseEnvelope> execute)
        {
            JsonObject request;
            try
            {
                // The as cast turns a valid array, string, number or null root into null, which is
                // then reported as -32600 (Invalid Request) rather than as a parse error. For
                // example, the text [1,2] parses without error but still yields -32600.
                request = JsonNode.Parse(json) as JsonObject;
                if (request == null)
                {
                    return CreateErrorResponse(null, -32600, "MCP JSON-RPC request must be an object.");
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is JsonException)
            {
                // -32700 is the JSON-RPC Parse error code, and the exception message is sent back
                // as-is. Only the three listed exception types are caught; any other exception
                // escapes to the caller.
                return CreateErrorResponse(null, -32700, ex.Message);
            }

            // A JsonNode can belong to only one parent, so the id is copied before it goes into a
            // response object; adding the node taken from request would throw. A missing id and an
            // explicit JSON null both read as null here and end up as "id": null.
            JsonNode id = CloneNode(request["id"]);
            // A missing method becomes an empty string. It matches no branch below and yields
            // -32601 with nothing after the colon in the message. Matching is ordinal, so a name
            // such as Initialize, with different case, is not recognized.
            string method = request["method"] == null ? string.Empty : request["method"].ToString();
            // Notifications (initialized, cancelled and the rest) get no response; callers must
            // treat a null return as "send nothing".
            if (method.StartsWith("notifications/", StringComparison.Ordinal))
            {
                return null;
            }

            // initialize ignores params entirely and always answers with the fixed capabilities
            // from CreateInitializeResult.
            if (string.Equals(method, "initialize", StringComparison.Ordinal))
            {
                return CreateResultResponse(id, CreateInitializeResult());
            }

            if (string.Equals(method, "tools/list", StringComparison.Ordinal))
            {
                return CreateResultResponse(id, CreateToolsListResult());
            }

            // tools/catalog and tools/get are answered like the other read-only methods, without
            // touching the SDK executor.
            if (string.Equals(method, "tools/catalog", StringComparison.Ordinal))
            {
                return CreateResultResponse(id, CreateToolsCatalogResult());
            }

            if (string.Equals(method, "tools/get", StringComparison.Ordinal))
            {
                return HandleToolsGet(id, request);
            }

            if (string.Equals(method, "tools/call", StringComparison.Ordinal))
            {
                // With a null execute, the fallback still lets tools/call produce a well-formed
                // reply describing the unconnected runtime instead of failing here.
                Func<McpSdkRequest, SdkResponseEnvelope> executor = execute ?? CreateDisconnectedSdkResponse;
                // The original json string is forwarded, so the call handler reads the id and
                // arguments from the text itself, not from the parsed request above.
                return toolCallHandler.Handle(json, executor);
            }

            // -32601 is the JSON-RPC Method not found code. Echoing the method name shows the
            // client which name was rejected.
            return CreateErrorResponse(id, -32601, "Unsupported MCP method: " + method);
        }

        /// <summary>
        /// Used as the executor when none is supplied. It copies the header and request id from the
        /// incoming envelope so the reply still matches the request. It reads Functions[0] without
        /// a check, so it relies on the mapped request holding at least one function.
        /// </summary>
        private static SdkResponseEnvelope CreateDisconnectedSdkResponse(McpSdkRequest request)
        {
            var response = new SdkResponseEnvelope(request.Envelope.Header, request.Envelope.RequestId, "SDK runtime is not connected to this MCP stdio server yet.");
            // Only the first function gets a result entry, under the fixed key func0, even when
            // the envelope lists more functions.
            response.AddResult(new SdkFunctionResult("func0", false, request.Envelope.Functions[0].Name, string.Empty, 1));
            return response;
        }

        /// <summary>
        /// listChanged is false, which tells the client not to expect notifications when the tool
        /// list changes. Tools are the only capability advertised.
        /// </summary>
        private static JsonObject CreateInitializeResult()
        {
            return new JsonObject
            {
                { "protocolVersion", ProtocolVersion },
                { "capabilities", new JsonObject
                    {
                        { "tools", new JsonObject
                            {
                                { "listChanged", false }
                            }
                        }
                    }
                },
                { "serverInfo", new JsonObject
                    {
                        { "name", "telririo-mcp" },
                        { "version", "0.1.0" }
                    }
                }
            };
        }

        /// <summary>
        /// Each available tool is emitted with its full detail: the input schema and, where one
        /// exists, the output schema. Order follows registry.ListAvailable. An empty registry gives
        /// an empty tools array, not an error.
        /// </summary>
        private JsonObject CreateToolsListResult()
        {
            var tools = new JsonArray();
            foreach (McpToolDefinition tool in registry.ListAvailable())
            {
                tools.Add(CreateToolDetail(tool));
            }

            return new JsonObject
            {
                { "tools", tools }
            };
        }

        /// <summary>
        /// A lighter listing than tools/list, with no description or schemas, just the title, the
        /// name and three classification fields. Safety and Endpoint are written with ToString, so
        /// enum values appear by name rather than by number.
        /// </summary>
        private JsonObject CreateToolsCatalogResult()
        {
            var tools = new JsonArray();
            foreach (McpToolDefinition tool in registry.ListAvailable())
            {
                tools.Add(new JsonObject
                {
                    { "title", CreateTitle(tool) },
                    { "name", tool.ToolName },
                    { "safety", tool.Safety.ToString() },
                    { "endpoint", tool.Endpoint.ToString() },
                    { "workflow", tool.IsWorkflow }
                });
            }

            return new JsonObject
            {
                { "tools", tools }
            };
        }

        /// <summary>
        /// Looks up one tool by params.name. A missing params object, a missing name or a
        /// whitespace-only name each yield -32602 (Invalid params) before the registry is
        /// consulted.
        /// </summary>
        private string HandleToolsGet(JsonNode id, JsonObject request)
        {
            JsonObject parameters = request["params"] as JsonObject;
            // The name is read through ToString, so a non-string value such as 5 becomes the name
            // "5". It then fails the registry lookup rather than the presence check.
            string name = parameters == null || parameters["name"] == null ? string.Empty : parameters["name"].ToString();
            if (string.IsNullOrWhiteSpace(name))
            {
                return CreateErrorResponse(id, -32602, "MCP tools/get requires params.name.");
            }

            McpToolDefinition tool;
            // A tool that exists but is not available gets the same error as an unknown name, so
            // callers cannot tell the two cases apart.
            if (!registry.TryGet(name, out tool) || !tool.IsAvailable)
            {
                return CreateErrorResponse(id, -32602, "MCP tool is not available: " + name);
            }

            return CreateResultResponse(id, new JsonObject
            {
                { "tool", CreateToolDetail(tool) }
            });
        }

        /// <summary>
        /// Shared by tools/list and tools/get, so both return identical entries for the same tool.
        /// </summary>
        private static JsonObject CreateToolDetail(McpToolDefinition tool)
        {
            var result = new JsonObject
            {
                { "title", CreateTitle(tool) },
                { "name", tool.ToolName },
                { "description", CreateDescription(tool) },
                { "inputSchema", CreateInputSchema(tool) }
            };

            // The key is added only when CreateOutputSchema returns a schema. A non-workflow tool
            // other than the error-code tool therefore has no outputSchema key at all.
            JsonObject outputSchema = CreateOutputSchema(tool);
            if (outputSchema != null)
            {
                result.Add("outputSchema", outputSchema);
            }

            return result;
        }

        /// <summary>
        /// A description from the registry wins. Only a null, empty or whitespace description gets
        /// the generated text naming the SDK function.
        /// </summary>
        private static string CreateDescription(McpToolDefinition tool)
        {
            if (!string.IsNullOrWhiteSpace(tool.Description))
            {
                return tool.Description;
            }

            // The hint is appended only for tools flagged RequiresConfirmation. This matches the
            // confirmed property that the generic branch of CreateInputSchema adds for such tools.
            string confirmation = tool.RequiresConfirmation ? " Requires confirmed=true before execution." : string.Empty;
            return "Low-level diagnostic SDK wrapper. Calls existing WebSocket SDK function " + tool.SdkFunctionName +
                   " through the SMART SDK contract." + confirmation;
        }

        /// <summary>
        /// Maps a fixed set of tool names to display titles by exact, case-sensitive comparison.
        /// Any other name uses the tool name itself as its title, including smart_move_card, which
        /// has its own input schema.
        /// </summary>
        private static string CreateTitle(McpToolDefinition tool)
        {
            if (tool.ToolName == "smart_prepare_printer")
            {
                return "Prepare SMART Printer";
            }
            if (tool.ToolName == "smart_read_status")
            {
                return "Read Printer Status";
            }
            if (tool.ToolName == "smart_check_ribbon")
            {
                return "Check Ribbon";
            }
            if (tool.ToolName == "smart_print_card")
            {
                return "Print Card";
            }
            if (tool.ToolName == "smart_draw_image")
            {
                return "Draw Image";
            }
            if (tool.ToolName == "smart_rf_repeat_test")
            {
                return "RF Repeat Test";
            }
            if (tool.ToolName == "smart_describe_error_code")
            {
                return "Describe Error Code";
            }
            if (tool.ToolName == "smart_clear_status")
            {
                return "Clear Printer Status";
            }
            if (tool.ToolName == "agent_get_network_config")
            {
                return "Get Agent Network Config";
            }
            if (tool.ToolName == "agent_get_version")
            {
                return "Get Agent Version";
            }

            return tool.ToolName;
        }

        /// <summary>
        /// Picks a hand-written JSON Schema by exact tool name; any name not matched gets a generic
        /// schema with a positional args array. Every branch sets additionalProperties to false, so
        /// a validating client must send no keys beyond those listed. The schema only describes the
        /// arguments; nothing in this class reads or enforces them.
        /// </summary>
        private static JsonObject CreateInputSchema(McpToolDefinition tool)
        {
            // Both connectOpt and connect_opt are declared, because with additionalProperties
            // false each alias must be listed for a client to send it. No property is required, so
            // an empty arguments object is valid.
            if (tool.ToolName == "smart_prepare_printer")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "device", new JsonObject
                                {
                                    { "type", "string" },
                                    { "description", "Printer device description returned by smart_prepare_printer discovery or smart_get_device_list. Omit to list available devices." }
                                }
                            },
                            { "orientation", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("landscape", "portrait") },
                                    { "description", "Printer orientation for opening the device. Defaults to landscape." }
                                }
                            },
                            { "deviceType", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("all", "usb", "network", "cloud") },
                                    { "description", "Named connection type used when connectOpt is omitted. Discovery defaults to usb; opening a named device defaults to all. Values map to SmartComm2 DEVICELIST constants: usb=0x01, network=0x02, all=0x03, cloud=0x10." }
                                }
                            },
                            { "connectOpt", new JsonObject
                                {
                                    { "type", "integer" },
                                    { "minimum", 0 },
                                    { "description", "Raw SC2CoreService connect_opt value. Overrides deviceType for both discovery and open-device calls. Use 1 for USB, 2 for network, 3 for USB+network, and 16 for cloud." }
                                }
                            },
                            { "connect_opt", new JsonObject
                                {
                                    { "type", "integer" },
                                    { "minimum", 0 },
                                    { "description", "Alias for connectOpt, matching the SDK parameter name." }
                                }
                            },
                            { "match", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("exact", "contains") },
                                    { "description", "How the device name should match discovered printers. Defaults to exact." }
                                }
                            }

                        }
                    },
                    { "additionalProperties", false }
                };
            }

            // One optional model property limited to five enum values; the schema allows omitting
            // it.
            if (tool.ToolName == "smart_read_status")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "model", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("auto", "smart50", "smart51", "smart52", "smart81") },
                                    { "description", "Optional printer model used for DevCode decoding. Omit or use auto to infer SMART-81 from two-word status; single-word status defaults to SMART-51-compatible decoding because the MCP layer cannot read DeviceCtx directly." }
                                }
                            }
                        }
                    },
                    { "additionalProperties", false }
                };
            }

            // An object with no properties at all. Combined with additionalProperties false, only
            // an empty arguments object validates. The two agent tools below use the same shape.
            if (tool.ToolName == "smart_check_ribbon")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "additionalProperties", false }
                };
            }

            // errorCode and error_code each accept either a string or an integer, so the code can
            // arrive as text or as a number. Neither property is required by the schema.
            if (tool.ToolName == "smart_describe_error_code")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "errorCode", new JsonObject
                                {
                                    { "type", new JsonArray("string", "integer") },
                                    { "description", "SDK error_code value, for example 80000004, 0x80000004, or 2147483652." }
                                }
                            },
                            { "error_code", new JsonObject
                                {
                                    { "type", new JsonArray("string", "integer") },
                                    { "description", "Alias for errorCode, matching SDK response field naming." }
                                }
                            }
                        }
                    },
                    { "additionalProperties", false }
                };
            }

            // confirmed is the only required property, so a call without it fails validation even
            // though printSide may be left out. The schema checks only that confirmed is present;
            // the rule that it must be true exists only in the description text.
            if (tool.ToolName == "smart_print_card")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "printSide", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("front", "both") },
                                    { "description", "Card side to print. Defaults to front. Use both only for a flippable printer and a prepared double-sided job." }
                                }
                            },
                            { "confirmed", new JsonObject
                                {
                                    { "type", "boolean" },
                                    { "description", "Must be true to execute physical card printing." }
                                }
                            }
                        }
                    },
                    { "required", new JsonArray("confirmed") },
                    { "additionalProperties", false }
                };
            }

            // imageData is required. x and y have a minimum of 0, width and height a minimum of 1,
            // and none of the four has a maximum. The defaults named in the descriptions are text
            // only; no default keyword is emitted.
            if (tool.ToolName == "smart_draw_image")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "imageData", new JsonObject
                                {
                                    { "type", "string" },
                                    { "description", "Image DataURL, raw base64, or an image path reachable by the SDK runtime." }
                                }
                            },
                            { "page", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("front", "back") },
                                    { "description", "Card page. Defaults to front." }
                                }
                            },
                            { "panel", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("color", "black", "overlay") },
                                    { "description", "Card panel. Defaults to color." }
                                }
                            },
                            { "x", CreateIntegerSchema("Left position in SDK card coordinates. Defaults to 100.", 0) },
                            { "y", CreateIntegerSchema("Top position in SDK card coordinates. Defaults to 200.", 0) },
                            { "width", CreateIntegerSchema("Image width in SDK card coordinates. Defaults to 300. For full-card drawing use 1040 on SMART-81 and 1012 on SMART-51/52 or other non-81 models.", 1) },
                            { "height", CreateIntegerSchema("Image height in SDK card coordinates. Defaults to 400. For full-card drawing use 664 on SMART-81 and 636 on SMART-51/52 or other non-81 models.", 1) },
                            { "scale", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("best", "fitFrame") },
                                    { "description", "Optional SmartDrawImage2 scale mode. When omitted, SmartDrawImage is used." }
                                }
                            },
                            { "align", new JsonObject
                                {
                                    { "type", "string" },
                                    { "enum", new JsonArray("center", "middleCenter") },
                                    { "description", "Optional SmartDrawImage2 alignment. When omitted, SmartDrawImage is used unless scale is supplied." }
                                }
                            }
                        }
                    },
                    { "required", new JsonArray("imageData") },
                    { "additionalProperties", false }
                };
            }

            // position is required and limited by enum to the integers 0 through 7, so a value
            // such as 8, or the string "1", fails validation.
            if (tool.ToolName == "smart_move_card")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "position", new JsonObject
                                {
                                    { "type", "integer" },
                                    { "enum", new JsonArray(0, 1, 2, 3, 4, 5, 6, 7) },
                                    { "description", "Required JSON integer passed to SmartMove. Values: 0=print position, 1=magnetic encoder, 2=internal IC/contact position, 3=RF position, 4=to rotator/flipper, 5=from rotator/flipper, 6=secondary RF/Omnikey module, 7=secondary IC position." }
                                }
                            }
                        }
                    },
                    { "required", new JsonArray("position") },
                    { "additionalProperties", false }
                };
            }

            // Each property schema is built once as a local so it can be reused for its snake_case
            // alias through CloneObject.
            if (tool.ToolName == "smart_rf_repeat_test")
            {
                // repeatCount runs from 1 to 100 and cardCount from 1 to 50. So 10 cards with 5
                // repeats each is valid, while 60 cards is not.
                JsonObject repeatCount = CreateBoundedIntegerSchema("Number of RF test repeats per card. Defaults to 1.", 1, 100);
                JsonObject cardCount = CreateBoundedIntegerSchema("Number of cards to process. Defaults to 1.", 1, 50);
                JsonObject rfPosition = new JsonObject
                {
                    { "type", "integer" },
                    { "enum", new JsonArray(3, 6) },
                    { "description", "RF card position. Values: 3=primary RF position, 6=secondary RF/Omnikey module. Defaults to 3." }
                };
                JsonObject moveCard = new JsonObject
                {
                    { "type", "boolean" },
                    { "description", "Move each card to the requested RF position before testing. Defaults to true." }
                };
                JsonObject ejectEachCard = new JsonObject
                {
                    { "type", "boolean" },
                    { "description", "Eject each card after the RF test cycle. Defaults to true." }
                };
                JsonObject transmitData = new JsonObject
                {
                    { "type", new JsonArray("string", "array", "object") },
                    { "description", "Optional SmartRFTransmit pass-through payload. If supplied while rfTestMode is omitted, the workflow preserves the previous custom transmit behavior. With explicit rfTestMode, use customTransmit." }
                };
                // The enum lists three modes. The description says how transmitData changes the
                // default when rfTestMode is absent, but the schema does not encode that
                // dependency.
                JsonObject rfTestMode = new JsonObject
                {
                    { "type", "string" },
                    { "enum", new JsonArray("default", "customTransmit", "powerOnly") },
                    { "description", "RF workflow mode. default runs profile-based RF read/write transmit steps between RFPowerOn/RFPowerOff. customTransmit sends transmitData exactly as smart_rf_transmit arguments. powerOnly keeps the old RFPowerOn/RFPowerOff-only check. Defaults to default unless transmitData is supplied." }
                };
                JsonObject profile = new JsonObject
                {
                    { "type", "string" },
                    { "enum", new JsonArray("auto", "mifare", "duali") },
                    { "description", "Default read/write command profile. auto currently resolves to the general MIFARE/APDU-style sequence; duali uses DUALi command prefixes. Defaults to auto." }
                };
                // block is bounded from 0 to 255 and, like profile, has no alias, because its name
                // has no separate snake_case form.
                JsonObject block = CreateBoundedIntegerSchema("RF block/page to authenticate, write, and read. Defaults to 4; choose a safe writable test block for the card in use.", 0, 255);
                JsonObject writeData = new JsonObject
                {
                    { "type", "string" },
                    { "description", "16-byte write payload as 32 hex characters. Defaults to ASCII bytes for 1234567890123456. Used only by the default read/write sequence." }
                };

                // Each alias gets a copy because a JsonNode can have only one parent; adding
                // repeatCount under two keys would throw on the second add. Only confirmed is
                // required.
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "repeatCount", repeatCount },
                            { "repeat_count", CloneObject(repeatCount) },
                            { "cardCount", cardCount },
                            { "card_count", CloneObject(cardCount) },
                            { "rfPosition", rfPosition },
                            { "rf_position", CloneObject(rfPosition) },
                            { "moveCard", moveCard },
                            { "move_card", CloneObject(moveCard) },
                            { "ejectEachCard", ejectEachCard },
                            { "eject_each_card", CloneObject(ejectEachCard) },
                            { "transmitData", transmitData },
                            { "transmit_data", CloneObject(transmitData) },
                            { "rfTestMode", rfTestMode },
                            { "rf_test_mode", CloneObject(rfTestMode) },
                            { "profile", profile },
                            { "block", block },
                            { "writeData", writeData },
                            { "write_data", CloneObject(writeData) },
                            { "confirmed", new JsonObject
                                {
                                    { "type", "boolean" },
                                    { "description", "Must be true to execute physical card movement and RF operations." }
                                }
                            }
                        }
                    },
                    { "required", new JsonArray("confirmed") },
                    { "additionalProperties", false }
                };
            }

            if (tool.ToolName == "agent_get_network_config")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "additionalProperties", false }
                };
            }

            if (tool.ToolName == "agent_get_version")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "additionalProperties", false }
                };
            }

            // Generic fallback for every tool name not matched above. It declares a single args
            // array with no item type, so any positional values pass.
            var properties = new JsonObject
            {
                { "args", new JsonObject
                    {
                        { "type", "array" },
                        { "description", "Positional arguments passed to the existing SDK function." }
                    }
                }
            };

            // confirmed is added only for tools that require confirmation, and only as an optional
            // property. Unlike the print and RF schemas, it is not listed as required.
            if (tool.RequiresConfirmation)
            {
                properties.Add("confirmed", new JsonObject
                {
                    { "type", "boolean" },
                    { "description", "Must be true for tools that can change printer state or settings." }
                });
            }

            return new JsonObject
            {
                { "type", "object" },
                { "properties", properties },
                { "additionalProperties", false }
            };
        }

        /// <summary>
        /// Integer schema with only a lower bound, used for the draw-image coordinates and sizes.
        /// </summary>
        private static JsonObject CreateIntegerSchema(string description, int minimum)
        {
            return new JsonObject
            {
                { "type", "integer" },
                { "description", description },
                { "minimum", minimum }
            };
        }

        /// <summary>
        /// Integer schema with inclusive minimum and maximum, as JSON Schema defines them. For
        /// example, minimum 1 and maximum 50 accepts 1 and 50 but rejects 0 and 51.
        /// </summary>
        private static JsonObject CreateBoundedIntegerSchema(string description, int minimum, int maximum)
        {
            return new JsonObject
            {
                { "type", "integer" },
                { "description", description },
                { "minimum", minimum },
                { "maximum", maximum }
            };
        }

        /// <summary>
        /// Deep copy made by serializing to text and parsing again. The result has no parent, so it
        /// can be attached elsewhere. value must not be null, because ToJsonString is called on it
        /// directly.
        /// </summary>
        private static JsonObject CloneObject(JsonObject value)
        {
            return JsonNode.Parse(value.ToJsonString()).AsObject();
        }

        /// <summary>
        /// The error-code tool's schema is checked by name before the workflow flag. Other
        /// non-workflow tools get null, and all workflow tools share one schema.
        /// </summary>
        private static JsonObject CreateOutputSchema(McpToolDefinition tool)
        {
            if (tool.ToolName == "smart_describe_error_code")
            {
                return new JsonObject
                {
                    { "type", "object" },
                    { "properties", new JsonObject
                        {
                            { "error_code", new JsonObject
                                {
                                    { "type", "string" }
                                }
                            },
                            { "decimal", new JsonObject
                                {
                                    { "type", "integer" }
                                }
                            },
                            { "known", new JsonObject
                                {
                                    { "type", "boolean" }
                                }
                            },
                            { "matches", new JsonObject
                                {
                                    { "type", "array" }
                                }
                            }
                        }
                    },
                    { "required", new JsonArray("error_code", "known", "matches") },
                    { "additionalProperties", true }
                };
            }

            // A null return makes CreateToolDetail leave out the outputSchema key.
            if (!tool.IsWorkflow)
            {
                return null;
            }

            // workflow, steps and functions are required while msg is optional.
            // additionalProperties true lets workflow results carry extra fields without failing
            // validation.
            return new JsonObject
            {
                { "type", "object" },
                { "properties", new JsonObject
                    {
                        { "workflow", new JsonObject
                            {
                                { "type", "string" }
                            }
                        },
                        { "msg", new JsonObject
                            {
                                { "type", "string" }
                            }
                        },
                        { "steps", new JsonObject
                            {
                                { "type", "array" }
                            }
                        },
                        { "functions", new JsonObject
                            {
                                { "type", "array" }
                            }
                        }
                    }
                },
                { "required", new JsonArray("workflow", "steps", "functions") },
                { "additionalProperties", true }
            };
        }

        /// <summary>
        /// Copies id again because this method cannot assume its caller passed a node with no
        /// parent; a null id is written as JSON null. result is attached directly, so each call
        /// needs a freshly built object.
        /// </summary>
        private static string CreateResultResponse(JsonNode id, JsonObject result)
        {
            return JsonSerializer.Serialize(new JsonObject
            {
                { "jsonrpc", "2.0" },
                { "id", CloneNode(id) },
                { "result", result }
            });
        }

        /// <summary>
        /// Same envelope as a result, but with an error object. A null message becomes an empty
        /// string, so the message field is always a string.
        /// </summary>
        private static string CreateErrorResponse(JsonNode id, int code, string message)
        {
            return JsonSerializer.Serialize(new JsonObject
            {
                { "jsonrpc", "2.0" },
                { "id", CloneNode(id) },
                { "error", new JsonObject
                    {
                        { "code", code },
                        { "message", message ?? string.Empty }
                    }
                }
            });
        }

        /// <summary>
        /// Round-trips through text so the copy has no parent. Null stays null, which is how a
        /// missing id and a JSON null id are both carried through to the response.
        /// </summary>
        private static JsonNode CloneNode(JsonNode node)
        {
            return node == null ? null : JsonNode.Parse(node.ToJsonString());
        }
    }
}

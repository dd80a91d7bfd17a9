/*
 * Turns an MCP tool name and JSON arguments into an SDK request envelope holding one function
 * call, after resolving the tool in a registry and rejecting disabled tools and workflows.
 * McpSdkRequest pairs the resolved tool definition with its envelopes and forwards Endpoint and
 * Safety from the tool. The remaining helpers each resolve the tool by name and return one
 * attribute of its definition.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using TelriRio.Protocol;

namespace TelriRio.Mcp
{
    public sealed class McpSdkRequest
    {
        public McpSdkRequest(McpToolDefinition tool, SdkRequestEnvelope envelope)
            : this(tool, new[] { envelope })
        {
        }

        public McpSdkRequest(
            McpToolDefinition tool,
            System.Collections.Generic.IEnumerable<SdkRequestEnvelope> envelopes)
        {
            Tool = tool;
            // Null counts as empty and is copied into a read-only list before the count check, so
            // a null or empty sequence throws ArgumentException.
            Envelopes = (envelopes ?? Enumerable.Empty<SdkRequestEnvelope>())
                .ToList()
                .AsReadOnly();
            if (Envelopes.Count == 0)
                throw new ArgumentException("At least one SDK request envelope is required.", "envelopes");
        }

        public McpToolDefinition Tool
        {
            get;
        }

        /// <summary>
        /// Index 0 always exists because the constructor rejects an empty list.
        /// </summary>
        public SdkRequestEnvelope Envelope => Envelopes[0];

        public System.Collections.Generic.IReadOnlyList<SdkRequestEnvelope> Envelopes
        {
            get;
        }

        public McpSdkEndpoint Endpoint => Tool.Endpoint;

        public McpToolSafety Safety => Tool.Safety;
    }

    public sealed class McpSdkRequestMapper
    {
        private readonly McpToolRegistry registry;

        public McpSdkRequestMapper(McpToolRegistry registry)
        {
            this.registry = registry
                ?? throw new ArgumentNullException("registry");
        }

        public SdkRequestEnvelope BuildRequest(
            string toolName,
            JsonArray arguments,
            int requestId)
        {
            // Same checks and exceptions as BuildTargetedRequest; only the tool definition is
            // dropped.
            return BuildTargetedRequest(toolName, arguments, requestId).Envelope;
        }

        public McpSdkRequest BuildTargetedRequest(
            string toolName,
            JsonArray arguments,
            int requestId)
        {
            // Unknown names fail in GetRequired first, then disabled tools, then workflows, since
            // the envelope built below carries exactly one function call.
            McpToolDefinition tool = registry.GetRequired(toolName);
            if (!tool.IsAvailable)
                throw new InvalidOperationException("MCP tool is disabled: " + toolName);
            if (tool.IsWorkflow)
                throw new InvalidOperationException("MCP workflow cannot be mapped to a single SDK function: " + toolName);

            // The single call gets the fixed id func0 and a deep copy of the arguments.
            SdkRequestEnvelope envelope = new SdkRequestEnvelope(
                "smart",
                requestId,
                1,
                1,
                new[]
                {
                    new SdkFunctionCall(
                        "func0",
                        tool.SdkFunctionName,
                        CloneArguments(arguments))
                });

            return new McpSdkRequest(tool, envelope);
        }

        public string GetToolName(string toolName)
        {
            return registry.GetRequired(toolName).ToolName;
        }

        public McpToolSafety GetSafety(string toolName)
        {
            return registry.GetRequired(toolName).Safety;
        }

        public McpSdkEndpoint GetEndpoint(string toolName)
        {
            return registry.GetRequired(toolName).Endpoint;
        }

        public bool IsWorkflow(string toolName)
        {
            return registry.GetRequired(toolName).IsWorkflow;
        }

        /// <summary>
        /// Each element is serialized and re-parsed, so the new array owns fresh nodes and the
        /// caller's array is left unchanged; a null array yields an empty one and null elements
        /// stay null.
        /// </summary>
        private static JsonArray CloneArguments(JsonArray arguments)
        {
            JsonArray result = new JsonArray();
            if (arguments == null)
                return result;

            foreach (JsonNode? argument in arguments)
                result.Add(argument == null
                    ? null
                    : JsonNode.Parse(argument.ToJsonString()));

            return result;
        }
    }
}

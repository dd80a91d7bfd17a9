/*
 * Immutable records for the SDK protocol: a function call parsed from a request, one function's
 * result for a response, and the outcome of running a command. Constructors turn null strings or
 * arguments into empty values, except a result's Id.
 */
using System;
using System.Text.Json.Nodes;

namespace TelriRio.Protocol
{
    public sealed class SdkFunctionCall
    {
        public SdkFunctionCall(string id, string name, JsonArray arguments)
        {
            // A blank or whitespace-only id or name is rejected; null arguments become an empty
            // array.
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Function id is required.", "id");
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Function name is required.", "name");

            Id = id;
            Name = name;
            Arguments = arguments ?? new JsonArray();
        }

        public string Id { get; }

        public string Name { get; }

        public JsonArray Arguments { get; }
    }

    public sealed class SdkFunctionResult
    {
        public SdkFunctionResult(string id, bool success, string functionName, string data, uint errorCode)
        {
            // Unlike the other strings, id is stored as given, possibly null.
            Id = id;
            Success = success;
            FunctionName = functionName ?? string.Empty;
            Data = data ?? string.Empty;
            ErrorCode = errorCode;
        }

        public string Id { get; }

        public bool Success { get; }

        public string FunctionName { get; }

        public string Data { get; }

        public uint ErrorCode { get; }
    }

    public sealed class SdkCommandExecutionResult
    {
        public SdkCommandExecutionResult(uint errorCode, string functionResult, string consoleMessage)
        {
            ErrorCode = errorCode;
            FunctionResult = functionResult ?? string.Empty;
            ConsoleMessage = consoleMessage ?? string.Empty;
        }

        public uint ErrorCode { get; }

        public string FunctionResult { get; }

        public string ConsoleMessage { get; }

        public bool Success
        {
            // Success is derived, not stored: it is true only when ErrorCode is 0.
            get { return ErrorCode == 0; }
        }
    }
}

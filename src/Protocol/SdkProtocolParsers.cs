/*
 * Converts SDK request and response messages between JSON text and envelope objects. A request
 * carries a header, an id, a total and index pair that marks its place in a multi-part transfer,
 * and a functions object keyed func0, func1 and so on; Parse checks that shape strictly and ToJson
 * rebuilds it. TryReadTransferState reads only total and index, so a caller can learn the stage
 * without full validation. Responses are built by adding results one by one and serialised with
 * ToJson, while their Parse skips malformed entries instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using TelriRio.Infrastructure;

namespace TelriRio.Protocol
{
    public sealed class SdkRequestEnvelope
    {
        public SdkRequestEnvelope(string header, int requestId, int total, int index, IEnumerable<SdkFunctionCall> functions)
        {
            Header = header ?? string.Empty;
            RequestId = requestId;
            Total = total;
            Index = index;
            // The function list is copied, so later changes to the passed sequence do not reach
            // the envelope; null gives an empty list.
            Functions = (functions ?? Enumerable.Empty<SdkFunctionCall>()).ToList().AsReadOnly();
        }

        public string Header { get; }

        public int RequestId { get; }

        public int Total { get; }

        public int Index { get; }

        /// <summary>
        /// Recomputed on each read from Total and Index through SdkTransferStagePolicy.
        /// </summary>
        public SdkTransferStage TransferStage
        {
            get { return SdkTransferStagePolicy.Determine(Total, Index); }
        }

        public IReadOnlyList<SdkFunctionCall> Functions { get; }

        /// <summary>
        /// Returns false instead of throwing for blank input, missing total or index, or any of the
        /// caught exception types, leaving stage Before and index IndexStart (1); header and
        /// functions are not required here.
        /// </summary>
        public static bool TryReadTransferState(string json, out SdkTransferStage transferStage, out int index)
        {
            transferStage = SdkTransferStage.Before;
            index = SdkTransferStagePolicy.IndexStart;

            if (string.IsNullOrWhiteSpace(json))
                return false;

            try
            {
                var root = JsonNode.Parse(json);
                if (root == null || root["total"] == null || root["index"] == null)
                    return false;

                int total = JsonValueReader.ReadRequiredInt(root, "total", "Request JSON");
                index = JsonValueReader.ReadRequiredInt(root, "index", "Request JSON");
                transferStage = SdkTransferStagePolicy.Determine(total, index);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is System.Text.Json.JsonException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Strict parse: blank input throws ArgumentException, invalid JSON makes JsonNode.Parse
        /// throw JsonException, and a missing header, id, total or index or a non-object functions
        /// value fails.
        /// </summary>
        public static SdkRequestEnvelope Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("Request JSON is required.", "json");

            var root = JsonNode.Parse(json);
            if (root == null)
                throw new FormatException("Request JSON is empty.");

            string header = JsonValueReader.ReadRequiredString(root, "header", "Request JSON");
            int requestId = JsonValueReader.ReadRequiredInt(root, "id", "Request JSON");
            int total = JsonValueReader.ReadRequiredInt(root, "total", "Request JSON");
            int index = JsonValueReader.ReadRequiredInt(root, "index", "Request JSON");

            JsonObject functionsObject = root["functions"] as JsonObject;
            if (functionsObject == null)
                throw new FormatException("Request JSON must contain a functions object.");

            // With n entries, every key func0 to func(n-1) must exist; since keys are unique the
            // set is exactly those names, so func0, func1, func3 is rejected.
            for (int i = 0; i < functionsObject.Count; ++i)
            {
                string expectedFunctionId = "func" + i.ToString();
                if (!functionsObject.ContainsKey(expectedFunctionId))
                    throw new FormatException("Request JSON is missing " + expectedFunctionId + ".");
            }

            var functions = new List<SdkFunctionCall>();
            // Sorts by the number after func rather than by key text, so func10 comes after func9
            // instead of between func1 and func2.
            foreach (var item in functionsObject.OrderBy(x => GetFunctionOrder(x.Key)))
            {
                JsonObject functionEnvelope = item.Value as JsonObject;
                // Each entry must look like {"func0": {"Name": [args]}}: one property whose name
                // is the function name and whose value is its argument array.
                if (functionEnvelope == null || functionEnvelope.Count != 1)
                    throw new FormatException(item.Key + " must contain exactly one function object.");

                var first = functionEnvelope.First();
                JsonArray arguments = first.Value as JsonArray;
                if (arguments == null)
                    throw new FormatException(first.Key + " arguments must be a JSON array.");

                // The argument array stays a node of the parsed tree, which is why ToJson copies
                // it before attaching it elsewhere.
                functions.Add(new SdkFunctionCall(item.Key, first.Key, arguments));
            }

            return new SdkRequestEnvelope(header, requestId, total, index, functions);
        }

        public string ToJson()
        {
            var functionsObject = new JsonObject();
            foreach (var function in Functions)
            {
                // Arguments are cloned because a JsonNode can belong to only one parent; adding
                // the original array again would throw InvalidOperationException.
                functionsObject.Add(function.Id, new JsonObject
                {
                    [function.Name] = CloneArguments(function.Arguments)
                });
            }

            var root = new JsonObject
            {
                ["header"] = Header,
                ["id"] = RequestId,
                ["total"] = Total,
                ["index"] = Index,
                ["functions"] = functionsObject
            };

            return System.Text.Json.JsonSerializer.Serialize(root);
        }

        /// <summary>
        /// Maps funcN (prefix matched case-insensitively) to N, so FUNC7 gives 7; any other key
        /// gets int.MaxValue and sorts after all numbered ones.
        /// </summary>
        private static int GetFunctionOrder(string functionId)
        {
            int order;
            if (functionId != null
                && functionId.StartsWith("func", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(functionId.Substring(4), out order))
            {
                return order;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Deep-copies each element by serialising and reparsing it; null elements stay JSON null,
        /// and a null array yields an empty one.
        /// </summary>
        private static JsonArray CloneArguments(JsonArray arguments)
        {
            var clone = new JsonArray();
            if (arguments == null)
                return clone;

            foreach (var item in arguments)
                clone.Add(item == null ? null : JsonNode.Parse(item.ToJsonString()));

            return clone;
        }
    }

    public sealed class SdkResponseEnvelope
    {
        /// <summary>
        /// Filled through AddResult; Results exposes it read-only, and ToJson writes entries in the
        /// order added.
        /// </summary>
        private readonly List<SdkFunctionResult> results = new List<SdkFunctionResult>();

        public SdkResponseEnvelope(string header, int responseId, string message)
        {
            Header = header ?? string.Empty;
            ResponseId = responseId;
            Message = message ?? string.Empty;
        }

        public string Header { get; }

        public int ResponseId { get; }

        public string Message { get; private set; }

        public IReadOnlyList<SdkFunctionResult> Results
        {
            get { return this.results.AsReadOnly(); }
        }

        public void SetMessage(string message)
        {
            Message = message ?? string.Empty;
        }

        /// <summary>
        /// Null is rejected; Ids need to be distinct, because ToJson adds them as object keys and
        /// JsonObject.Add throws on a repeated key.
        /// </summary>
        public void AddResult(SdkFunctionResult result)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            this.results.Add(result);
        }

        public string ToJson()
        {
            var resultObject = new JsonObject();
            foreach (var result in this.results)
            {
                // error_code is written as uppercase hex without a prefix, so 255 becomes FF and 0
                // stays 0; the key names Result, ResponseID and msg differ from the request's.
                resultObject.Add(result.Id, new JsonObject
                {
                    ["success"] = result.Success,
                    ["func_name"] = result.FunctionName,
                    ["data"] = result.Data,
                    ["error_code"] = string.Format("{0:X}", result.ErrorCode)
                });
            }

            var root = new JsonObject
            {
                ["header"] = Header,
                ["Result"] = resultObject,
                ["ResponseID"] = ResponseId,
                ["msg"] = Message
            };

            return System.Text.Json.JsonSerializer.Serialize(root);
        }

        /// <summary>
        /// Lenient parse: header, ResponseID and msg use the non-required readers, a missing Result
        /// object yields a response with no results, and non-object result entries are skipped.
        /// </summary>
        public static SdkResponseEnvelope Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("Response JSON is required.", "json");

            var root = JsonNode.Parse(json);
            if (root == null)
                throw new FormatException("Response JSON is empty.");

            string header = JsonValueReader.ReadString(root, "header");
            int responseId = JsonValueReader.ReadInt(root, "ResponseID");
            string message = JsonValueReader.ReadString(root, "msg");
            var response = new SdkResponseEnvelope(header, responseId, message);

            JsonObject resultObject = root["Result"] as JsonObject;
            if (resultObject == null)
                return response;

            foreach (var item in resultObject)
            {
                JsonObject itemObject = item.Value as JsonObject;
                if (itemObject == null)
                    continue;

                // Each key becomes the result Id, and error_code is read with ReadHexUInt.
                response.AddResult(new SdkFunctionResult(
                    item.Key,
                    JsonValueReader.ReadBool(itemObject, "success"),
                    JsonValueReader.ReadString(itemObject, "func_name"),
                    JsonValueReader.ReadString(itemObject, "data"),
                    JsonValueReader.ReadHexUInt(itemObject, "error_code")));
            }

            return response;
        }
    }
}

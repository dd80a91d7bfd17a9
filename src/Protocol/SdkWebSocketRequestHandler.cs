/*
 * Runs the functions of one request envelope in order through a caller-supplied delegate, passing
 * each function's result and console message into the next call, and builds a response with one
 * entry per function run. Execution stops at the first failed function. The two shorter overloads
 * wrap a two-argument delegate that ignores the console message and forward to the full overload.
 */
using System;

namespace TelriRio.Protocol
{
    public sealed class SdkWebSocketRequestHandler
    {
        public SdkWebSocketHandleResult Handle(
            SdkRequestEnvelope request,
            Func<SdkFunctionCall, string, SdkCommandExecutionResult> execute)
        {
            // Same as the next overload with a null seed.
            return Handle(
                request,
                null,
                delegate(SdkFunctionCall function, string functionResult, string consoleMessage)
                {
                    return execute(function, functionResult);
                });
        }

        public SdkWebSocketHandleResult Handle(
            SdkRequestEnvelope request,
            string initialFunctionResult,
            Func<SdkFunctionCall, string, SdkCommandExecutionResult> execute)
        {
            return Handle(
                request,
                initialFunctionResult,
                delegate(SdkFunctionCall function, string functionResult, string consoleMessage)
                {
                    return execute(function, functionResult);
                });
        }

        public SdkWebSocketHandleResult Handle(
            SdkRequestEnvelope request,
            string initialFunctionResult,
            Func<SdkFunctionCall, string, string, SdkCommandExecutionResult> execute)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (execute == null)
                throw new ArgumentNullException("execute");

            // With no seed value, the first function receives the chunk progress, e.g. Index 1 of
            // Total 4 gives "0.25" in any culture. A Total of zero yields "NaN" or "Infinity" rather than
            // throwing, because this is float division.
            string functionResult = initialFunctionResult
                ?? ((float)request.Index / request.Total).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string consoleMessage = string.Empty;

            // The response starts with the request's header and id and an empty message; results
            // are appended in run order.
            SdkResponseEnvelope response = new SdkResponseEnvelope(
                request.Header,
                request.RequestId,
                string.Empty);

            foreach (SdkFunctionCall function in request.Functions)
            {
                SdkCommandExecutionResult commandResult = execute(
                    function,
                    functionResult,
                    consoleMessage);
                // Outputs feed the next call, e.g. a first function returning "x" hands "x" to the
                // second as its functionResult.
                functionResult = commandResult.FunctionResult;
                consoleMessage = commandResult.ConsoleMessage;

                response.AddResult(new SdkFunctionResult(
                    function.Id,
                    commandResult.Success,
                    function.Name,
                    commandResult.FunctionResult,
                    commandResult.ErrorCode));
                // Overwritten on every pass, so the response keeps the console message of the last
                // function run.
                response.SetMessage(commandResult.ConsoleMessage);

                // A failed function still has its result recorded above; later functions never run
                // and get no entry.
                if (!commandResult.Success)
                    break;
            }

            // Returns the serialized response with the request's transfer stage.
            return new SdkWebSocketHandleResult(
                response.ToJson(),
                request.TransferStage);
        }
    }
}

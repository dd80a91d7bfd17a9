/*
 * Processes one incoming WebSocket text message: it records the transfer stage and index on the
 * accumulator, parses the message into a request envelope and passes it to a request handler,
 * which runs each function through the caller's execute delegate. The transfer state is read with
 * TryReadTransferState before full parsing, so the accumulator is updated even if parsing then
 * fails. Only when that read finds nothing is the parsed envelope's stage used. The parameterless
 * constructor builds its own handler.
 */
using System;

namespace TelriRio.Protocol
{
    public sealed class SdkWebSocketMessageProcessor
    {
        private readonly SdkWebSocketRequestHandler handler;

        public SdkWebSocketMessageProcessor()
            : this(new SdkWebSocketRequestHandler())
        {
        }

        public SdkWebSocketMessageProcessor(SdkWebSocketRequestHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");

            this.handler = handler;
        }

        public SdkWebSocketHandleResult Process(
            string message,
            MessageAccumulator accumulator,
            Action<string, bool> log,
            Func<SdkFunctionCall, string, string, SdkCommandExecutionResult> execute)
        {
            // A null seed lets the handler derive the first function's input from the request's
            // Index and Total.
            return Process(message, accumulator, log, null, execute);
        }

        public SdkWebSocketHandleResult Process(
            string message,
            MessageAccumulator accumulator,
            Action<string, bool> log,
            string initialFunctionResult,
            Func<SdkFunctionCall, string, string, SdkCommandExecutionResult> execute)
        {
            if (accumulator == null)
                throw new ArgumentNullException("accumulator");
            if (log == null)
                throw new ArgumentNullException("log");
            if (execute == null)
                throw new ArgumentNullException("execute");

            SdkTransferStage transferStage;
            int index;
            bool hasTransferState = SdkRequestEnvelope.TryReadTransferState(
                message,
                out transferStage,
                out index);

            if (hasTransferState)
                ApplyTransferState(accumulator, transferStage, index);

            SdkRequestEnvelope request;
            try
            {
                request = SdkRequestEnvelope.Parse(message);
            }
            catch (Exception ex)
                when (ex is FormatException || ex is ArgumentException || ex is System.Text.Json.JsonException)
            {
                // Parse failures of these three kinds are logged and return null instead of a
                // result; other exceptions propagate.
                log("  json: " + ex.Message, accumulator.IsSilentMode);
                return null;
            }

            // Applied only when TryReadTransferState found nothing, so the state is never applied
            // twice for one message.
            if (!hasTransferState)
                ApplyTransferState(accumulator, request.TransferStage, request.Index);

            log("[Received a message]", accumulator.IsSilentMode);
            return handler.Handle(request, initialFunctionResult, execute);
        }

        private static void ApplyTransferState(
            MessageAccumulator accumulator,
            SdkTransferStage transferStage,
            int index)
        {
            SdkWebSocketTransferStateApplier.Apply(accumulator, transferStage, index);
        }
    }
}

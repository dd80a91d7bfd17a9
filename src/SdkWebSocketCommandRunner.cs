/*
 * Turns one SdkFunctionCall into a CommandPayload and sends it through an ICommandExecutor on the
 * SC70 or SC2 path. It then logs the console message and reinitializes on failure. The caller
 * supplies logging, the silent-mode check and reinitialization as delegates. Execute returns the
 * result code together with the payload's result and console text as they stand after dispatch.
 */
using System;
using TelriRio.Protocol;

namespace TelriRio
{
    /// <summary>
    /// SDK typed function execution boundary.
    /// Transport-specific actions stay in the caller through injected delegates.
    /// </summary>
    public sealed class SdkWebSocketCommandRunner
    {
        private readonly ICommandExecutor executor;
        private readonly Func<bool> isSilentMode;
        private readonly Action<string, bool> log;
        /// <summary>
        /// Optional: the constructor accepts null, and Execute then skips reinitialization.
        /// </summary>
        private readonly Action reinitialize;
        private readonly bool useSmart70;
        private readonly bool failureLogUsesSilentMode;

        public SdkWebSocketCommandRunner(
            ICommandExecutor executor,
            Func<bool> isSilentMode,
            Action<string, bool> log,
            Action reinitialize,
            bool useSmart70,
            bool failureLogUsesSilentMode)
        {
            if (executor == null)
                throw new ArgumentNullException(nameof(executor));
            if (isSilentMode == null)
                throw new ArgumentNullException(nameof(isSilentMode));
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            this.executor = executor;
            this.isSilentMode = isSilentMode;
            this.log = log;
            this.reinitialize = reinitialize;
            this.useSmart70 = useSmart70;
            this.failureLogUsesSilentMode = failureLogUsesSilentMode;
        }

        public SdkCommandExecutionResult Execute(SdkFunctionCall function, string functionResult, string consoleMessage)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            CommandPayload payload = new CommandPayload(
                function.Name,
                function.Arguments,
                functionResult,
                consoleMessage);

            uint errorCode = useSmart70
                ? executor.Dispatch70(payload)
                : executor.Dispatch(payload);

            bool failed = errorCode != 0;
            // On success the flag is isSilentMode(). On a nonzero code it is isSilentMode() only
            // when failureLogUsesSilentMode is set; otherwise it is false, and isSilentMode is not
            // called.
            log(payload.console_msg, (!failed || failureLogUsesSilentMode) && isSilentMode());

            // Runs only after logging; an exception from dispatch skips both the log call and
            // reinitialization.
            if (failed && reinitialize != null)
                reinitialize();

            return new SdkCommandExecutionResult(errorCode, payload.func_result, payload.console_msg);
        }
    }
}

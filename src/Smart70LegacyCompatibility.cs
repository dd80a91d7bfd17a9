/*
 * Serves the Smart70 WebSocket path by exposing a WebSocketRoute with two handlers. Its request
 * handler runs SDK messages through a command runner configured for Smart70. Its close handler
 * shuts the client's Smart70 device connection. Both handlers work on the per-connection
 * ClientContext under its PrinterCommandSync lock.
 */
using System.Text.Json.Nodes;
using TelriRio.Protocol;
namespace TelriRio
{
    internal sealed class Smart70LegacyCompatibility
    {
        private const string Smart70Path = "/SmartPrinterWebSDK/Smart70";
        private readonly MainWindow mainWindow;
        public Smart70LegacyCompatibility(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            Route = new WebSocketRoute(ExecuteSdkRequest, CloseDeviceConnection);
        }
        public WebSocketRoute Route { get; }
        public static bool IsPath(string path)
        {
            // Matched case-insensitively, so "/smartprinterwebsdk/smart70" also selects this
            // route.
            return string.Equals(path, Smart70Path, System.StringComparison.OrdinalIgnoreCase);
        }
        public SdkWebSocketHandleResult ExecuteSdkRequest(WebSocketClientConnection connection, string message)
        {
            // Passed to Process as the starting function result, whereas the primary route's
            // handler calls Process without this argument.
            var initialFunctionResult = "1";

            var processor = new SdkWebSocketMessageProcessor();
            return processor.Process(
                message,
                connection.ClientContext.Accumulator,
                (logMessage, silentMode) => mainWindow.LogMsg(logMessage, silentMode),
                initialFunctionResult,
                (function, currentResult, consoleMessage) =>
                {
                    var websocketSender = new WebSocketClientSender(connection);
                    var runner = new SdkWebSocketCommandRunner(
                        new CommandProcessor(mainWindow, new CommandContext(connection.ClientContext, websocketSender)),
                        () => connection.ClientContext.Accumulator.IsSilentMode,
                        (logMessage, silentMode) => mainWindow.LogMsg(logMessage, silentMode),
                        () =>
                        {
                            // The reinitialize callback takes the same lock as
                            // CloseDeviceConnection and checks DeviceConnectionClosed, so once the
                            // socket has closed the device is not reopened.
                            lock (connection.ClientContext.PrinterCommandSync)
                            {
                                if (connection.ClientContext.DeviceConnectionClosed)
                                {
                                    return;
                                }

                                // Uses CurrentService70, where the primary route uses
                                // CurrentService.
                                connection.ClientContext.CurrentService70?.Reinitialize();
                            }
                        },
                        useSmart70: true,
                        failureLogUsesSilentMode: false);

                    return runner.Execute(function, currentResult, consoleMessage);
                });
        }
        private static void CloseDeviceConnection(WebSocketClientConnection connection)
        {
            var clientContext = connection.ClientContext;
            // The flag is set first under the lock, so a reinitialize already waiting on the lock
            // sees it and returns.
            lock (clientContext.PrinterCommandSync)
            {
                clientContext.DeviceConnectionClosed = true;
                clientContext.NetKeepAlive?.Stop();
                clientContext.NetKeepAlive = null;
                clientContext.CurrentService70?.DCLCloseDevice();
            }
        }
    }
}

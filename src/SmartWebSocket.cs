/*
 * Hosts a loopback HttpListener, upgrades requests on the two SDK paths to WebSocket connections
 * and hands each one to WebSocketConnectionRunner with its route's handler. The constructor starts
 * the listener and a background accept loop. Each accepted request runs on its own task, which
 * normalizes the path, picks a route and registers the connection under a fresh id. When the run
 * ends or fails, that task removes the connection and calls the route's close handler.
 * Per-connection state lives in a new ClientContext.
 */
namespace TelriRio
{
    using System.Collections.Concurrent;
    using System.Net;
    using global::TelriRio.Protocol;
    public class SmartWebSocket
    {
        private const string SmartPrinterPath = "/SmartPrinterWebSDK";
        private readonly MainWindow mainWindow;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly HttpListener listener;
        private readonly WebSocketConnectionRunner connectionRunner;
        /// <summary>
        /// Live connections keyed by id. The dictionary is concurrent because each connection adds
        /// and removes itself from its own task.
        /// </summary>
        private readonly ConcurrentDictionary<long, WebSocketClientConnection> connections = new ConcurrentDictionary<long, WebSocketClientConnection>();
        private readonly Smart70LegacyCompatibility smart70LegacyCompatibility;
        /// <summary>
        /// Incremented with Interlocked, so the first connection gets 1 and ids stay unique across
        /// concurrent accepts.
        /// </summary>
        private long nextConnectionId;

        public SmartWebSocket(MainWindow mainWindow, string websocketPortStr)
        {
            this.mainWindow = mainWindow;
            connectionRunner = new WebSocketConnectionRunner(message => mainWindow.LogMsg(message, false));
            smart70LegacyCompatibility = new Smart70LegacyCompatibility(mainWindow);
            // A non-numeric port makes int.Parse throw, so construction fails before the listener
            // exists.
            var websocketPort = int.Parse(websocketPortStr);
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + websocketPort + "/");
            listener.Start();
            // The accept loop is started without awaiting, and the constructor returns once the
            // listener is running.
            _ = Task.Run(() => ListenForHttpRequestsAsync(cancellation.Token));
            mainWindow.LogMsg("WebSocket is started", false);
        }
        private async Task ListenForHttpRequestsAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Each context is passed to its own task so the loop goes straight back to
                    // waiting for the next request.
                    var context = await listener.GetContextAsync().ConfigureAwait(false);
                    _ = Task.Run(() => OpenWebSocketConnectionAsync(context, token));
                }
                catch (HttpListenerException)
                {
                    // Listener errors are logged only while no cancellation is requested. In every
                    // case the loop goes on to the next iteration.
                    if (!token.IsCancellationRequested)
                    {
                        mainWindow.LogMsg("OnErrorHttpListener stopped unexpectedly", false);
                    }
                }
                catch (ObjectDisposedException)
                {
                    if (!token.IsCancellationRequested)
                    {
                        mainWindow.LogMsg("OnErrorHttpListener disposed unexpectedly", false);
                    }
                }
                catch (Exception ex)
                {
                    mainWindow.LogMsg("OnError" + ex.Message, false);
                }
            }
        }
        private async Task OpenWebSocketConnectionAsync(HttpListenerContext context, CancellationToken token)
        {
            // A missing URL becomes "/", which matches no route and gets a 404.
            var path = NormalizePath(context.Request.Url?.AbsolutePath);
            var route = SelectRouteForPath(path);
            if (route == null)
            {
                CloseHttpRequest(context, HttpStatusCode.NotFound);
                return;
            }

            // A known path without a WebSocket upgrade gets a 400.
            if (!context.Request.IsWebSocketRequest)
            {
                CloseHttpRequest(context, HttpStatusCode.BadRequest);
                return;
            }
            var connectionId = Interlocked.Increment(ref nextConnectionId);
            WebSocketClientConnection? connection = null;
            try
            {
                // A null subprotocol is passed, so none is negotiated.
                var websocketContext = await context.AcceptWebSocketAsync(null).ConfigureAwait(false);
                var clientContext = new ClientContext();
                connection = new WebSocketClientConnection(clientContext, websocketContext.WebSocket);
                // Registered only after the handshake. If AcceptWebSocketAsync throws, the
                // connection is never added and the finally block skips the close handler.
                connections[connectionId] = connection;
                mainWindow.LogMsg("OnOpen", false);
                await connectionRunner.RunAsync(connection, token, route.ExecuteSdkRequest).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                mainWindow.LogMsg("OnError" + ex.Message, false);
            }
            finally
            {
                // TryRemove makes the route's close handler run once per registered connection,
                // before Dispose.
                if (connections.TryRemove(connectionId, out var closedConnection))
                {
                    route.CloseDeviceConnection(closedConnection);
                }
                connection?.Dispose();
                mainWindow.LogMsg("OnClose", false);
            }
        }

        /// <summary>
        /// Handler for the primary path. It processes messages like the Smart70 route but uses
        /// CurrentService, sets useSmart70 to false and makes failure logging follow silent mode.
        /// </summary>
        private SdkWebSocketHandleResult ExecuteSmartPrinterRequest(WebSocketClientConnection connection, string message)
        {
            var processor = new SdkWebSocketMessageProcessor();
            return processor.Process(
                message,
                connection.ClientContext.Accumulator,
                (logMessage, silentMode) => mainWindow.LogMsg(logMessage, silentMode),
                (function, currentResult, consoleMessage) =>
                {
                    var websocketSender = new WebSocketClientSender(connection);
                    var commandContext = new CommandContext(connection.ClientContext, websocketSender);
                    var runner = new SdkWebSocketCommandRunner(
                        new CommandProcessor(mainWindow, commandContext),
                        () => connection.ClientContext.Accumulator.IsSilentMode,
                        (logMessage, silentMode) => mainWindow.LogMsg(logMessage, silentMode),
                        () =>
                        {
                            lock (connection.ClientContext.PrinterCommandSync)
                            {
                                if (connection.ClientContext.DeviceConnectionClosed)
                                {
                                    return;
                                }

                                connection.ClientContext.CurrentService?.Reinitialize();
                            }
                        },
                        useSmart70: false,
                        failureLogUsesSilentMode: true);

                    return runner.Execute(function, currentResult, consoleMessage);
                });
        }
        private static void CloseHttpRequest(HttpListenerContext context, HttpStatusCode statusCode)
        {
            context.Response.StatusCode = (int)statusCode;
            context.Response.Close();
        }
        /// <summary>
        /// Sets DeviceConnectionClosed under the lock before stopping the keep-alive and closing
        /// CurrentService. A reinitialize waiting on the lock then returns without reopening the
        /// device.
        /// </summary>
        private static void ClosePrimaryDeviceConnection(WebSocketClientConnection connection)
        {
            var clientContext = connection.ClientContext;
            lock (clientContext.PrinterCommandSync)
            {
                clientContext.DeviceConnectionClosed = true;
                clientContext.NetKeepAlive?.Stop();
                clientContext.NetKeepAlive = null;
                clientContext.CurrentService?.DCLCloseDevice();
            }
        }
        private WebSocketRoute? SelectRouteForPath(string path)
        {
            if (string.Equals(path, SmartPrinterPath, StringComparison.OrdinalIgnoreCase))
            {
                // A new route object is built per request for this path, while the Smart70 path
                // reuses one instance.
                return new WebSocketRoute(ExecuteSmartPrinterRequest, ClosePrimaryDeviceConnection);
            }

            if (Smart70LegacyCompatibility.IsPath(path))
            {
                return smart70LegacyCompatibility.Route;
            }

            return null;
        }
        /// <summary>
        /// Examples: null or "" gives "/", and "/SmartPrinterWebSDK/" gives "/SmartPrinterWebSDK".
        /// "/" stays as it is because its length is 1, while "//" trims to "", which matches no
        /// route.
        /// </summary>
        private static string NormalizePath(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "/";
            }

            if (path.Length > 1 && path.EndsWith("/", StringComparison.Ordinal))
            {
                return path.TrimEnd('/');
            }

            return path;
        }
    }
}

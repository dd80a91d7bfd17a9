using System.Net.WebSockets;
using System.Text;
using TelriRio.Protocol;

namespace TelriRio.Mcp;

/// <summary>
/// The MCP stdio server: one JSON-RPC message per stdin line, one answer per stdout line, and
/// everything else on stderr. Tool calls go to the running agent over its WebSocket SDK.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int port;
        string iniPath = Path.Combine(AppContext.BaseDirectory, "SMART_Agent.ini");
        bool found = args.Length > 0 ? int.TryParse(args[0], out port) : TryReadIniPort(iniPath, out port);
        if (!found)
        {
            Console.Error.WriteLine("Usage: TelriRio.Mcp <port>. Without it the port is [settings] websocket_port= in " + iniPath + ".");
            return 2;
        }

        // UTF-8 both ways whatever the console code page, and "\n" line ends.
        var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
        var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { NewLine = "\n" };
        Serve(input, output, port);
        return 0;
    }

    /// <summary>
    /// Runs until input ends. The agent connections stay open for the whole session, because the
    /// agent closes the printer when a connection closes.
    /// </summary>
    public static void Serve(TextReader input, TextWriter output, int port)
    {
        var handler = new McpJsonRpcHandler(McpToolRegistry.CreateDefault());
        using var agent = new AgentConnection(port);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            try
            {
                string answer = handler.Handle(line, agent.Execute);
                if (answer != null)
                {
                    output.WriteLine(answer);
                    output.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
    }

    /// <summary>
    /// The agent reads websocket_port from [settings]; like the agent, there is no default port.
    /// </summary>
    private static bool TryReadIniPort(string path, out int port)
    {
        port = 0;
        if (!File.Exists(path))
            return false;

        var ini = new IniFile();
        ini.Load(path);
        return int.TryParse(ini["settings"]["websocket_port"], out port);
    }

    /// <summary>
    /// One socket per agent path, kept open across calls. Calls are serialized, because the chunks
    /// of one request must go out back to back and responses are matched by order, not by id.
    /// </summary>
    private sealed class AgentConnection : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(120);
        private readonly Dictionary<string, ClientWebSocket> sockets = new Dictionary<string, ClientWebSocket>();
        private readonly int port;

        public AgentConnection(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Returns the first response holding a failed result, else the last one. It never throws
        /// and never returns null: a failed connect, a timeout or a closed socket drops that
        /// connection, so the next call reconnects, and comes back as a failed response.
        /// </summary>
        public SdkResponseEnvelope Execute(McpSdkRequest request)
        {
            string path = request.Endpoint == McpSdkEndpoint.Smart70 ? "/SmartPrinterWebSDK/Smart70" : "/SmartPrinterWebSDK";
            lock (sockets)
            {
                try
                {
                    ClientWebSocket socket = Connect(path);
                    SdkResponseEnvelope response = null;
                    foreach (SdkRequestEnvelope envelope in request.Envelopes)
                    {
                        using var timeout = new CancellationTokenSource(Timeout);
                        socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(envelope.ToJson())), WebSocketMessageType.Text, true, timeout.Token).GetAwaiter().GetResult();
                        // The agent pushes "Event" messages during some commands; they answer nothing.
                        do
                            response = SdkResponseEnvelope.Parse(Receive(socket, timeout.Token));
                        while (string.Equals(response.Header, "Event", StringComparison.Ordinal));

                        if (response.Results.Any(result => !result.Success))
                            break;
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    Drop(path);
                    var response = new SdkResponseEnvelope(request.Envelope.Header, request.Envelope.RequestId, "SMART Agent at ws://127.0.0.1:" + port + path + " failed: " + ex.Message);
                    response.AddResult(new SdkFunctionResult("func0", false, request.Envelope.Functions[0].Name, string.Empty, 1));
                    return response;
                }
            }
        }

        public void Dispose()
        {
            foreach (string path in sockets.Keys.ToList())
            {
                try
                {
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    sockets[path].CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token).GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is InvalidOperationException)
                {
                }

                Drop(path);
            }
        }

        private ClientWebSocket Connect(string path)
        {
            if (sockets.TryGetValue(path, out ClientWebSocket socket) && socket.State == WebSocketState.Open)
                return socket;

            Drop(path);
            socket = new ClientWebSocket();
            sockets[path] = socket;
            using var timeout = new CancellationTokenSource(Timeout);
            socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + path), timeout.Token).GetAwaiter().GetResult();
            return socket;
        }

        private void Drop(string path)
        {
            if (sockets.Remove(path, out ClientWebSocket socket))
                socket.Dispose();
        }

        /// <summary>
        /// Reads one whole text message, which may arrive in several frames.
        /// </summary>
        private static string Receive(ClientWebSocket socket, CancellationToken token)
        {
            var buffer = new byte[16 * 1024];
            using var message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).GetAwaiter().GetResult();
                if (result.MessageType == WebSocketMessageType.Close)
                    throw new WebSocketException("The agent closed the connection.");

                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                    return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}

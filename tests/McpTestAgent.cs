/*
 * Gives the MCP tests both ends of a session. Session drives the server's Serve loop from an
 * enumerator of lines and parses each stdout line as JSON. McpTestAgent accepts WebSocket
 * connections on a loopback HttpListener, records each path and each envelope, and answers through
 * the real message processor. The answer delegate gets the shared per-connection accumulator, so a
 * delegate can follow chunked transfers across envelopes.
 */
extern alias mcp;

using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using TelriRio;
using TelriRio.Protocol;

/// <summary>
/// Serves the agent's WebSocket SDK on a loopback port. Each message goes through the agent's own
/// message processor with a per-connection accumulator; `answer` plays the printer. Every answer
/// is preceded by a pushed "Event" message and split into two frames.
/// </summary>
sealed class McpTestAgent : IDisposable
{
    /// <summary>
    /// The listener is started in the constructor and closed by Dispose. Closing it ends the accept
    /// loop.
    /// </summary>
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<SdkFunctionCall, MessageAccumulator, SdkCommandExecutionResult> answer;

    /// <summary>
    /// A port of 0 asks for a free one. A given port lets a test start the agent on a port the
    /// server was already told to use.
    /// </summary>
    public McpTestAgent(Func<SdkFunctionCall, MessageAccumulator, SdkCommandExecutionResult> answer, int port = 0)
    {
        this.answer = answer;
        Port = port == 0 ? FreePort() : port;
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        // The accept loop runs unawaited for the agent's lifetime, so the constructor returns as
        // soon as listening starts.
        _ = AcceptAsync();
    }

    public int Port { get; }

    /// <summary>The path of each accepted connection.</summary>
    public List<string> Paths { get; } = new List<string>();

    /// <summary>Every envelope received, in order.</summary>
    public List<JsonNode> Received { get; } = new List<JsonNode>();

    public static SdkCommandExecutionResult Ok(string data) => new SdkCommandExecutionResult(0, data, string.Empty);

    /// <summary>
    /// Binding to port 0 lets the system assign a port, which is read back before the probe is
    /// stopped. The port is only known to be free at that moment.
    /// </summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Runs the MCP server over the given stdin lines, read one at a time as the server asks for
    /// them, and returns its stdout lines.
    /// </summary>
    public static List<JsonNode> Session(int port, IEnumerable<string> lines)
    {
        var output = new StringWriter();
        mcp::TelriRio.Mcp.Program.Serve(new LineReader(lines.GetEnumerator()), output, port);
        // Empty entries are dropped, so the trailing newline and notifications yield no element,
        // and each remaining line must be a full JSON document.
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => JsonNode.Parse(line)).ToList();
    }

    /// <summary>
    /// The arguments string is spliced into the request as raw JSON, so it must already be valid
    /// JSON.
    /// </summary>
    public static string Call(int id, string tool, string arguments = "{}") =>
        "{\"jsonrpc\":\"2.0\",\"id\":" + id + ",\"method\":\"tools/call\",\"params\":{\"name\":\"" + tool + "\",\"arguments\":" + arguments + "}}";

    public void Dispose() => listener.Close();

    /// <summary>
    /// Returning null once the enumerator is exhausted tells the server that stdin has ended.
    /// </summary>
    private sealed class LineReader(IEnumerator<string> lines) : TextReader
    {
        public override string ReadLine() => lines.MoveNext() ? lines.Current : null;
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            // Any failure to get a context, such as the one after Dispose closes the listener,
            // ends the loop quietly.
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            Paths.Add(context.Request.Url.AbsolutePath);
            // Each connection is served on its own unawaited task, so the next connection can be
            // accepted while earlier ones are still open.
            _ = ServeAsync((await context.AcceptWebSocketAsync(null)).WebSocket);
        }
    }

    private async Task ServeAsync(WebSocket socket)
    {
        // One accumulator per connection persists across that connection's messages, which lets a
        // chunked request build up over several envelopes.
        var accumulator = new MessageAccumulator();
        var buffer = new byte[64 * 1024];
        var message = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), default);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, default);
                socket.Dispose();
                return;
            }

            message.Write(buffer, 0, result.Count);
            // A message can come in several frames. Bytes are collected until EndOfMessage, and
            // only then is the text parsed.
            if (!result.EndOfMessage)
                continue;

            string text = Encoding.UTF8.GetString(message.ToArray());
            // Truncating the stream resets it for the next message without a new allocation.
            message.SetLength(0);
            Received.Add(JsonNode.Parse(text));
            // Logging is discarded, and the answer ignores the previous result and console
            // arguments, passing only the call and this connection's accumulator.
            string reply = new SdkWebSocketMessageProcessor().Process(text, accumulator, (log, silent) => { }, (call, previous, console) => answer(call, accumulator)).ResponseJson;
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            await socket.SendAsync(Encoding.UTF8.GetBytes("{\"header\":\"Event\",\"ResponseID\":\"\",\"msg\":\"busy\"}"), WebSocketMessageType.Text, true, default);
            // The reply is split at half its byte length. For example, an 11-byte reply goes out
            // as 5 bytes and then 6, with only the second frame marked as the end of the message.
            await socket.SendAsync(new ArraySegment<byte>(bytes, 0, bytes.Length / 2), WebSocketMessageType.Text, false, default);
            await socket.SendAsync(new ArraySegment<byte>(bytes, bytes.Length / 2, bytes.Length - bytes.Length / 2), WebSocketMessageType.Text, true, default);
        }
    }
}

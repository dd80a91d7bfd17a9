/*
 * Runs one WebSocket client connection: the runner reads whole messages in a loop, hands each text
 * message to a request handler and sends back the handler's response JSON.
 * WebSocketClientConnection owns the socket and serialises sends with a one-slot semaphore, and
 * WebSocketClientSender exposes those sends through IClientMessenger. The loop ends on
 * cancellation, a socket that is no longer open, or a close frame, and then finishes the close
 * handshake if the peer started it.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelriRio.Protocol;

namespace TelriRio
{
    internal sealed class WebSocketClientConnection : IDisposable
    {
        /// <summary>
        /// A System.Net.WebSockets socket allows only one send at a time, so concurrent SendAsync
        /// calls wait here in turn.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public WebSocketClientConnection(ClientContext clientContext, WebSocket webSocket)
        {
            ClientContext = clientContext;
            WebSocket = webSocket;
        }

        public ClientContext ClientContext { get; }

        public WebSocket WebSocket { get; }

        public async Task<bool> SendAsync(string message)
        {
            if (WebSocket == null || WebSocket.State != WebSocketState.Open)
                return false;

            byte[] sendBytes = Encoding.UTF8.GetBytes(message);
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Checked again after the wait, since the socket may have closed while another
                // send held the lock; a closed socket gives false rather than an exception.
                if (WebSocket.State != WebSocketState.Open)
                    return false;

                await WebSocket.SendAsync(new ArraySegment<byte>(sendBytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                return true;
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Releases the semaphore and the socket; ClientContext is left untouched.
        /// </summary>
        public void Dispose()
        {
            sendLock.Dispose();
            WebSocket?.Dispose();
        }
    }

    internal sealed class WebSocketClientSender : IClientMessenger
    {
        private readonly WebSocketClientConnection connection;

        public WebSocketClientSender(WebSocketClientConnection connection)
        {
            this.connection = connection;
        }

        public Task<bool> SendAsync(string message)
        {
            // A sender without a connection reports failure instead of throwing.
            if (this.connection == null)
                return Task.FromResult(false);

            return this.connection.SendAsync(message);
        }
    }

    internal sealed class WebSocketConnectionRunner
    {
        /// <summary>
        /// Size of each receive chunk; longer messages are assembled across several reads by
        /// WebSocketMessageReader.
        /// </summary>
        private const int ReceiveBufferSize = 8192;

        private readonly Action<string> logMessage;
        private readonly WebSocketMessageReader messageReader;

        public WebSocketConnectionRunner(Action<string> logMessage)
        {
            this.logMessage = logMessage;
            this.messageReader = new WebSocketMessageReader(ReceiveBufferSize);
        }

        public async Task RunAsync(WebSocketClientConnection connection, CancellationToken token, Func<WebSocketClientConnection, string, SdkWebSocketHandleResult> executeSdkRequest)
        {
            while (!token.IsCancellationRequested && connection.WebSocket.State == WebSocketState.Open)
            {
                // A null message means a close frame arrived; an exception from this read is not
                // caught and ends RunAsync.
                IncomingWebSocketMessage message = await this.messageReader.ReadCompleteMessageAsync(connection.WebSocket, token).ConfigureAwait(false);
                if (message == null)
                    break;

                if (message.MessageType != WebSocketMessageType.Text)
                {
                    this.logMessage("OnErrorUnsupported binary websocket message");
                    continue;
                }

                try
                {
                    // A null result sends nothing; if the send finds the socket closed it returns
                    // false and the loop ends on its next state check.
                    SdkWebSocketHandleResult result = executeSdkRequest(connection, message.Text);
                    if (result != null)
                        await connection.SendAsync(result.ResponseJson).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failing request is isolated; keep the WebSocket connection alive
                    // so later commands can still run.
                    this.logMessage("OnError" + ex.Message);
                }
            }

            // Completes the close handshake only when the peer initiated it.
            if (connection.WebSocket.State == WebSocketState.CloseReceived)
                await connection.WebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
        }
    }
}

/*
 * Assembles a WebSocket message from its frames into memory and returns it with its type, decoding
 * text as UTF-8; a close frame yields null instead of a message.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelriRio
{
    internal sealed class IncomingWebSocketMessage
    {
        public IncomingWebSocketMessage(WebSocketMessageType messageType, string text)
        {
            MessageType = messageType;
            Text = text;
        }

        public WebSocketMessageType MessageType { get; }

        public string Text { get; }
    }

    /// <summary>
    /// Reads a full WebSocket message before the caller interprets transfer state.
    /// </summary>
    internal sealed class WebSocketMessageReader
    {
        private readonly int bufferSize;

        public WebSocketMessageReader(int bufferSize)
        {
            this.bufferSize = bufferSize;
        }

        public async Task<IncomingWebSocketMessage> ReadCompleteMessageAsync(WebSocket webSocket, CancellationToken token)
        {
            // A fresh buffer per call; with 8192 bytes, a 20000-byte message takes at least three
            // reads (8192, 8192, 3616).
            var buffer = new byte[bufferSize];
            using (var stream = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    // Any partial data already read is dropped.
                    if (result.MessageType == WebSocketMessageType.Close)
                        return null;

                    stream.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);

                // Decoding after all frames are joined keeps a multi-byte character split across
                // frames intact; binary messages get empty text.
                string text = result.MessageType == WebSocketMessageType.Text
                    ? Encoding.UTF8.GetString(stream.ToArray())
                    : string.Empty;

                return new IncomingWebSocketMessage(result.MessageType, text);
            }
        }
    }
}

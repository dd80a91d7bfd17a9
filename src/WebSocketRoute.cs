/*
 * Bundles the two callbacks a connection needs: one that turns a request's text into a response
 * for that connection, and one that closes its device connection.
 */
using System;
using TelriRio.Protocol;

namespace TelriRio
{
    internal sealed class WebSocketRoute
    {
        public WebSocketRoute(Func<WebSocketClientConnection, string, SdkWebSocketHandleResult> executeSdkRequest, Action<WebSocketClientConnection> closeDeviceConnection)
        {
            ExecuteSdkRequest = executeSdkRequest;
            CloseDeviceConnection = closeDeviceConnection;
        }

        public Func<WebSocketClientConnection, string, SdkWebSocketHandleResult> ExecuteSdkRequest { get; }

        public Action<WebSocketClientConnection> CloseDeviceConnection { get; }
    }
}

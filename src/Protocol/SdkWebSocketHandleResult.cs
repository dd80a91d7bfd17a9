/*
 * Pairs the JSON response to send with the transfer stage of the request it answers; a null
 * response becomes empty.
 */
namespace TelriRio.Protocol
{
    public sealed class SdkWebSocketHandleResult
    {
        public SdkWebSocketHandleResult(string responseJson, SdkTransferStage transferStage)
        {
            ResponseJson = responseJson ?? string.Empty;
            TransferStage = transferStage;
        }

        public string ResponseJson { get; }

        public SdkTransferStage TransferStage { get; }
    }

}

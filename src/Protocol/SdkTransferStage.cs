/*
 * Implicit values 0, 1 and 2 equal those of TransferState.
 */
namespace TelriRio.Protocol
{
    public enum SdkTransferStage
    {
        Before,
        InProgress,
        End,
    }
}

/*
 * Maps a request's total and index to a transfer stage, then applies that stage to a
 * MessageAccumulator, resetting its received data at the start of a transfer and switching silent
 * mode on for middle parts and off at the end.
 */
using System;

namespace TelriRio.Protocol
{
    public static class SdkTransferStagePolicy
    {
        public const int TotalStart = 1;
        public const int IndexStart = 1;

        /// <summary>
        /// Total 1 gives Before whatever the index; with total 3, index 1 and 2 give InProgress and
        /// index 3 gives End.
        /// </summary>
        public static SdkTransferStage Determine(int total, int index)
        {
            if (total == TotalStart)
                return SdkTransferStage.Before;

            if (total == index)
                return SdkTransferStage.End;

            return SdkTransferStage.InProgress;
        }
    }

    public static class SdkWebSocketTransferStateApplier
    {
        public static void Apply(MessageAccumulator accumulator, SdkTransferStage transferStage, int index)
        {
            if (accumulator == null)
                throw new ArgumentNullException("accumulator");

            if (transferStage == SdkTransferStage.Before)
            {
                accumulator.ResetReceivedData();
                accumulator.SetTransferState(TransferState.BEFORE);
                return;
            }

            if (transferStage == SdkTransferStage.End)
            {
                accumulator.SetTransferState(TransferState.END);
                accumulator.IsSilentMode = false;
                return;
            }

            // The first part of a multi-part transfer clears data left from a previous one.
            if (index == SdkTransferStagePolicy.IndexStart)
                accumulator.ResetReceivedData();

            accumulator.SetTransferState(TransferState.IN_PROGRESS);
            accumulator.IsSilentMode = true;
        }
    }

}

/*
 * Collects incoming text chunks into one bounded buffer and tracks a three-step transfer state.
 * All buffer and state access is taken under one lock, so chunks arriving on different threads are
 * appended whole. Once an append would pass the character limit, it is refused and a flag stays
 * set until ResetReceivedData clears both the buffer and the flag.
 */
using System.Text;

namespace TelriRio
{
    public class MessageAccumulator
    {
        /// <summary>
        /// 512 × 1024 × 1024 = 536,870,912 characters.
        /// </summary>
        public const int DefaultMaxReceivedDataChars = 512 * 1024 * 1024;

        readonly object _lock = new object();
        readonly StringBuilder _received_base64 = new StringBuilder();
        readonly int _maxReceivedDataChars;

        TransferState _transfer_state;

        public MessageAccumulator() : this(DefaultMaxReceivedDataChars)
        {
        }

        public MessageAccumulator(int maxReceivedDataChars)
        {
            if (maxReceivedDataChars <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxReceivedDataChars));

            _maxReceivedDataChars = maxReceivedDataChars;
        }

        public bool IsSilentMode { get; set; }

        public bool IsReceivedDataLimitExceeded { get; private set; }

        public int MaxReceivedDataChars => _maxReceivedDataChars;

        public void ResetReceivedData()
        {
            lock (_lock)
            {
                _received_base64.Clear();
                IsReceivedDataLimitExceeded = false;
            }
        }

        public bool AddReceivedData(string input_data)
        {
            if (string.IsNullOrEmpty(input_data))
                return true;

            lock (_lock)
            {
                // Written as a subtraction so the sum of two large lengths cannot overflow int;
                // with a limit of 10, a buffer of 8 and a 3-character chunk, 8 > 7 rejects the
                // whole chunk and nothing is appended.
                if (_received_base64.Length > _maxReceivedDataChars - input_data.Length)
                {
                    IsReceivedDataLimitExceeded = true;
                    return false;
                }

                _received_base64.Append(input_data);
                return true;
            }
        }

        public string GetReceivedData()
        {
            lock (_lock)
                return _received_base64.ToString();
        }

        public int GetReceivedDataLength()
        {
            lock (_lock)
                return _received_base64.Length;
        }

        public void MoveToNextState()
        {
            lock (_lock)
            {
                // Steps BEFORE to IN_PROGRESS to END and back to BEFORE; any value outside those
                // three lands on END.
                _transfer_state = _transfer_state switch
                {
                    TransferState.BEFORE => TransferState.IN_PROGRESS,
                    TransferState.IN_PROGRESS => TransferState.END,
                    TransferState.END => TransferState.BEFORE,
                    _ => TransferState.END,
                };
            }
        }
        public void SetTransferState(TransferState transfer_state)
        {
            lock (_lock)
                _transfer_state = transfer_state;
        }

        public TransferState GetTransferState()
        {
            lock (_lock)
                return _transfer_state;
        }
        public bool IsTransferState(TransferState transfer_state)
        {
            lock (_lock)
                return _transfer_state == transfer_state;
        }
    }
}

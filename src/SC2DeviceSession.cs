/*
 * Keeps the state of one SC2 printer. SC2DeviceContext holds device settings and the SDK printer
 * info. SC2DeviceSession wraps a context and adds the NET server login, the connection state and
 * the card ATR buffer. DeviceName, DeviceId and Pid have no storage of their own and read and
 * write through the printer info.
 */
using System;

namespace TelriRio
{
    public sealed class SC2DeviceContext
    {
        private string device_description;
        private SC2.SmartComm2.SMART_PRINTER_INFO printer_info;

        public DeviceState State { get; set; }
        public string Serial { get; set; }

        public SC2.SmartComm2.SMART_PRINTER_INFO PrinterInfo
        {
            get { return printer_info; }
            set { printer_info = value; }
        }

        public SC2.CSC2.SMART_DEVGROUP DeviceGroup { get; set; }
        public ConnectOption ConnectionType { get; set; }
        public int PrintSide { get; set; }
        public bool ShouldPrint { get; set; }
        public int Dpi { get; set; }
        public string RfReader { get; set; }
        public string IcReader { get; set; }
        public int ResolutionDiv { get; set; }

        public string DeviceDescription
        {
            // Null is stored and returned as an empty string.
            get { return device_description ?? string.Empty; }
            set { device_description = value ?? string.Empty; }
        }

        public string DeviceName
        {
            // A null name in the printer info reads as empty; the setter copies the whole info,
            // sets the nested std field and stores the copy back.
            get { return printer_info.std.name ?? string.Empty; }
            set
            {
                SC2.SmartComm2.SMART_PRINTER_INFO info = printer_info;
                info.std.name = value ?? string.Empty;
                printer_info = info;
            }
        }

        public string DeviceId
        {
            get { return printer_info.std.id ?? string.Empty; }
            set
            {
                SC2.SmartComm2.SMART_PRINTER_INFO info = printer_info;
                info.std.id = value ?? string.Empty;
                printer_info = info;
            }
        }

        public int Pid
        {
            get { return printer_info.std.pid; }
            set
            {
                SC2.SmartComm2.SMART_PRINTER_INFO info = printer_info;
                info.std.pid = value;
                printer_info = info;
            }
        }

        /// <summary>
        /// A new context and a reset one start from identical defaults.
        /// </summary>
        public SC2DeviceContext()
        {
            Reset();
        }

        public void Reset()
        {
            State = DeviceState.Closed;
            Serial = string.Empty;
            device_description = string.Empty;
            // This also resets what DeviceName, DeviceId and Pid report.
            printer_info = default(SC2.SmartComm2.SMART_PRINTER_INFO);
            DeviceGroup = SC2.CSC2.SMART_DEVGROUP.GROUP_SMART30;
            ConnectionType = ConnectOption.NONE;
            PrintSide = 0;
            ShouldPrint = true;
            Dpi = 300;
            RfReader = string.Empty;
            IcReader = string.Empty;
            ResolutionDiv = 1;
        }
    }

    public sealed class SC2DeviceSession
    {
        public SC2DeviceContext Device { get; }
        public string NetId { get; set; }
        public string NetPassword { get; set; }
        public NetServerState NetServerState { get; set; }
        /// <summary>
        /// Each flag tests a single state, so the two are not defined as each other's negation.
        /// </summary>
        public bool IsNetServerConnected { get { return NetServerState == NetServerState.Connected; } }
        public bool IsNetServerDisconnected { get { return NetServerState == NetServerState.Disconnected; } }
        public byte[] CardAtr { get; private set; }

        public SC2DeviceSession()
            : this(new SC2DeviceContext())
        {
        }

        public SC2DeviceSession(SC2DeviceContext device)
        {
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
            NetId = "admin";
            NetPassword = null;
            NetServerState = NetServerState.Disconnected;
            // A new session starts with 64 zero bytes as its ATR.
            CardAtr = new byte[64];
        }

        public void ResetCardAtr()
        {
            CardAtr = new byte[64];
        }

        public void SetCardAtr(byte[] cardAtr)
        {
            if (cardAtr == null || cardAtr.Length == 0)
            {
                ResetCardAtr();
                return;
            }

            // The input is cloned at its own length, so a 10-byte ATR is stored as 10 bytes, not
            // padded to 64, and later edits to the caller's array don't reach it.
            CardAtr = (byte[])cardAtr.Clone();
        }
    }
}

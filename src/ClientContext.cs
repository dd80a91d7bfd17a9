/*
 * Holds one client's shared state, which CommandProcessor reads and changes while holding
 * PrinterCommandSync: the current SC2 and SC70 services, routers and device sessions, the
 * accumulator and the NET keep-alive timer.
 */
namespace TelriRio
{
    public class ClientContext
    {
        public SC2CoreService CurrentService { get; set; }
        public SmartComm70Service CurrentService70 { get; set; }
        public SC2CoreRouter CurrentRouter { get; set; }
        public SmartComm70Router CurrentRouter70 { get; set; }
        public SC2DeviceSession CurrentSc2DeviceSession { get; set; }
        public SC70DeviceSession CurrentSc70DeviceSession { get; set; }
        public MessageAccumulator Accumulator { get; set; }
        public NetKeepAliveTimer NetKeepAlive { get; set; }
        /// <summary>
        /// Dispatch and Dispatch70 lock on this object, and each new keep-alive timer receives the
        /// same instance.
        /// </summary>
        public object PrinterCommandSync { get; } = new object();
        public bool DeviceConnectionClosed { get; set; }
        public ClientContext()
        {
            Accumulator = new MessageAccumulator();
        }
    }
}

/*
 * Holds the state of one SC70 printer: SC70DeviceContext keeps plain settings that Reset restores
 * to defaults, and SC70DeviceSession wraps exactly one non-null context.
 */
using System;

namespace TelriRio
{
    public sealed class SC70DeviceContext
    {
        private string device_description;

        public DeviceState State { get; set; }

        public string DeviceDescription
        {
            get { return device_description ?? string.Empty; }
            set { device_description = value ?? string.Empty; }
        }

        public int Pid { get; set; }
        /// <summary>
        /// A raw uint starting at 0; Dispatch70 decides whether the link is NET from
        /// CurrentService70.GetConnType(), not from this property.
        /// </summary>
        public uint ConnectionType { get; set; }
        public int PrintSide { get; set; }
        public bool ShouldPrint { get; set; }
        public int Dpi { get; set; }

        public SC70DeviceContext()
        {
            Reset();
        }

        public void Reset()
        {
            State = DeviceState.Closed;
            DeviceDescription = string.Empty;
            Pid = 0;
            ConnectionType = 0;
            PrintSide = 0;
            ShouldPrint = true;
            Dpi = 300;
        }
    }

    public sealed class SC70DeviceSession
    {
        public SC70DeviceContext Device { get; }

        public SC70DeviceSession()
            : this(new SC70DeviceContext())
        {
        }

        public SC70DeviceSession(SC70DeviceContext device)
        {
            // Null is rejected, so Device is always set.
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
        }
    }
}

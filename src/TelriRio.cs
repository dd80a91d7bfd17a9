/*
 * Shared enumerations for connection kind, name matching, RF card type, transfer stage, sensor
 * moves, router kind and device and server state, each member carrying an explicit number, plus
 * the options struct used at initialization.
 */
using System;

namespace TelriRio
{
    public enum ConnectOption : uint
    {
        NONE = 0,
        USB = 1,
        USBNET = 2,
        NET = 3,
        /// <summary>
        /// 0x3 spans the low two bits that hold NONE through NET, so masking leaves one of those
        /// four; for example 0x7 &amp; 0x3 is 3, NET.
        /// </summary>
        PROTO_MASK = 0x3
    }

    public enum MatchOption : int
    {
        INCLUDE = 0,
        EXACT = 1,
    }

    public enum RFType : int
    {
        /// <summary>
        /// UNSET is -1 so it stays apart from the real card types, which start at 0.
        /// </summary>
        UNSET = -1,
        MIFARE = 0,
        TYPE15693 = 1,
        TYPE14443A = 2,
        TYPE14443B = 3
    }

    public enum TransferState : int
    {
        BEFORE = 0,
        IN_PROGRESS = 1,
        END = 2
    }

    /// <summary>
    /// Incoming MoveSensor codes, translated to the library's MOVESET_SENSOR values.
    /// </summary>
    public enum MoveSensorCmd : int
    {
        MOVESET_SENSOR_BACK = 0,
        MOVESET_SENSOR_FRONT = 1,
        MOVESET_SENSOR_FROM_BACK_TO_RF = 2,
        MOVESET_SENSOR_FROM_BACK_TO_IC = 3,
        MOVESET_SENSOR_RF_TO_RF = 4,
        MOVESET_SENSOR_RF_TO_IC = 5
    }

    public enum CommandRouterKind : int
    {
        Smart = 0,
        Agent = 1
    }

    public enum DeviceState : int
    {
        Closed = 0,
        Opened = 1,
        Faulted = 2
    }

    public enum NetKeepAliveAction : int
    {
        None = 0,
        Start = 1,
        Stop = 2
    }

    public enum NetServerState : int
    {
        Disconnected = 0,
        Connected = 1,
        Unknown = 2
    }

    public struct InitOptions
    {
        public short orientation;
        public int printSide;
        public int printMode;
        public bool rotate180;
    }
}

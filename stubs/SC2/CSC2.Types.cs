// Stand-in for the printer maker's device SDK (namespace SC2) and for the printer behind it.
// Not the maker's code: written from the callers in src/. This file holds the nested types of
// CSC2 and the SDK enums that the services use unqualified. Error values follow src/SM_GeneralError.cs.
using System.Text.Json.Serialization;
using TelriRio;

namespace SC2
{
    public partial class CSC2
    {
        [JsonConverter(typeof(CustomJsonConverters.PrinterItemConverter))]
        public struct PRINTERITEM { public string name, id, dev, desc; public int pid; }
        [JsonConverter(typeof(CustomJsonConverters.PrinterListConverter))]
        public struct PRINTERLIST { public int n; public PRINTERITEM[] item; }

        public struct PRINTERINFO { public PRINTERINFO_STD std; public PRINTERINFO_OPT opt; }
        public struct PRINTERINFO_STD { public int dev_type; public int pid; public PRINTERINFO_USB usb; }
        public struct PRINTERINFO_USB { public bool is_bridge; }
        public struct PRINTERINFO_OPT { public string ic1, ic2; }

        public enum SMART_DEVGROUP : int
        {
            GROUP_UNKNOWN, GROUP_NOT_CONNECT,
            GROUP_SMART30, GROUP_SMART31, GROUP_SMART32,
            GROUP_SMART50, GROUP_SMART51, GROUP_SMART52, GROUP_SMART62,
            GROUP_SMART81, GROUP_SMART81H, GROUP_SMART81PLUS,
        }

        public enum SMART_ERROR : uint
        {
            ERR_OK = 0,
            ERR_NOHARDWARE = 0x80000000,       // no printer found
            ERR_NOCONNECTION = 0x80000003,     // printer does not exist
            ERR_INVALID_ARGUMENT = 0x80000004,
            ERR_NOINTERFACE = 0x80000005,      // device open failed
            ERR_NOTOPENED = 0x8000002A,
        }

        public enum SMART_PAGE : byte { PAGE_FRONT = 0, PAGE_BACK = 1 }
        public enum SMART_RASTER_COLOR : byte { COLOR_FULL = 0 }
        public enum SMART_INTERFACE : int { INTERFACE_USB = 1 }
        public enum SMART_RFSLOTNO : int { CONTACTLESS = 1 }
        public enum SMART_SCSLOTNO : int { CONTACT_1 = 1 }
        public enum SMART_DATA_TYPE : int { SMART_DATA_TYPE_USER = 1 }

        public struct SMSTATX2 { public SMSTAT_S50 s50; public SMSTAT_S51 s51; public SMSTAT_S52 s52; public SMSTAT_S81 s81; }
        public struct SMSTAT_S50 { public ulong status; }
        public struct SMSTAT_S51 { public ulong ms; public ulong status; }
        public struct SMSTAT_S52 { public ulong ms1, ms2, ef1, ef2; }
        public struct SMSTAT_S81 { public ulong ms; public ulong ef; }
        public struct SMSTAT1_S81 { }

        public struct PRINTER_STATUS_EXTENDED { public EXT_FILM film; }
        public struct LAMINATOR_STATUS_EXTENDED { public EXT_MACHINE machine; public EXT_FILM film; }
        public struct EXT_MACHINE { public ushort model; public byte vendor, region; }
        public struct EXT_FILM { public ushort model; public byte vendor, region; public int type, max, curr, maker; }
    }

    public enum MOVESET : int { MOVESET_CARD_TO_RF = 3, MOVESET_CF_TO_RF = 6, MOVESET_CF_TO_IC = 7 }
    public enum MOVESET_SENSOR : int
    {
        MOVESET_SENSOR_BACK = 1, MOVESET_SENSOR_FRONT, MOVESET_SENSOR_FROM_BACK_TO_RF,
        MOVESET_SENSOR_FROM_BACK_TO_IC, MOVESET_SENSOR_RF_TO_RF, MOVESET_SENSOR_RF_TO_IC
    }

    public static class RC { public const uint SUCCESS = 0; }

    public enum ERROR_CODE : uint
    {
        SUCCESS = 0,
        ERR_DEVICE_NOT_CONNECTED = 0x80000003,
        ERR_PARAMETER_INVALID = 0x80000004,
        ERR_INVALID_PARAM = 0x80000004,
        ERR_PORT_INIT_IO = 0x80000005,
        ERR_PORT_RW = 0x80000006,
        ERR_DEVICE_NOT_OPEN = 0x8000002A,
        ERR_INVALID_COMMAND = 0x80000041,
        ERR_IC = 0x80000045,
    }

    public class CPSINFO { public enum Side : int { Front = 0, Back = 1 } }
    public enum PrintSide : int { Front = 0, FrontAndBack = 1, Duplex = 2 }
    public enum DEIVCECONNECTION : int { AUTO_OPEN = 0, USB = 1 }
    public enum DEVICE_CHANGE_ACTION : int { IGNORE = 0, RETURN_ERROR = 1 }
    public enum DCM_USB : int { DCM_USB_POLLING_LIST = 1 }
    public enum eDCLREPLY : uint { DCL_E_UNKNOWN = 0x80000FFF }
    public enum DEVTYPE : int { DEVTYPE_USB = 1, DEVTYPE_NET = 2 }
    public enum FAN_NUM : byte { FAN1 = 1, FAN2 = 2 }
    public enum RESULT : uint { RESULT_SUCCESS = 0 }
    public enum JobType : byte { ST_CALIBRARION = 1, ST_RUNMOTOR = 2, ST_INASHIELD_HWUNLOCK = 3 }
    public enum ModuleType : int { MAG = 0, LED, MG, MAG_EJECT, HOLODOOR, HOLOSET, PUNCH }
    public enum RotateDegree : int { ROTATE_0_DEGREE = 0 }
    public enum FONT_OPTION : int { FONT_OPTION_NONE = 0 }
}

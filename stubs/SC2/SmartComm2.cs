// Stand-in for the printer maker's device SDK (namespace SC2) and for the printer behind it.
// Not the maker's code: written from the callers in src/. SmartComm2 holds the SDK's constants and
// the structs the services pass in and out (printer info, text block, DEVMODEs, network configs).
using System.Text.Json.Serialization;
using TelriRio;

namespace SC2
{
    public class SmartComm2
    {
        // ---- network and certificate config (field sizes as used by CustomJsonConverters) ----
        [JsonConverter(typeof(CustomJsonConverters.CertServiceConverter))]
        public struct CERT_SERVICE
        {
            public int len_ca_pem; public byte[] ca_pem;           // 16384
            public int len_client_pem; public byte[] client_pem;   // 16384
            public int len_client_key; public byte[] client_key;   // 16384
            public byte[] client_key_pw;                           // 64
        }
        [JsonConverter(typeof(CustomJsonConverters.Service_8021XConverter))]
        public struct SERVICE_8021X
        {
            public int len_ca_pem; public byte[] ca_pem;
            public int len_client_eth_pem; public byte[] client_eth_pem;
            public int len_client_eth_key; public byte[] client_eth_key;
            public byte[] client_eth_key_pw;
            public int len_client_wifi_pem; public byte[] client_wifi_pem;
            public int len_client_wifi_key; public byte[] client_wifi_key;
            public byte[] client_wifi_key_pw;
        }
        [JsonConverter(typeof(CustomJsonConverters.CertificateConfigConverter))]
        public struct SMART_CERTIFICATE_CONFIG
        {
            public int len; public int ver;
            public SERVICE_8021X service_8021x;
            public CERT_SERVICE[] service; // always 2 entries
        }
        [JsonConverter(typeof(CustomJsonConverters.SystemConfigConverter))]
        public struct SMART_SYSTEM_CONFIG_VER2_ALT
        {
            public int b_on_dhcp; public byte[] ip; public byte[] mask; public byte[] gw; // 4,4,4
            public int b_wifi; public int b_wifi_dhcp;
            public byte[] wifi_essid; public byte[] wifi_key;                             // 32,32
            public byte[] wifi_ip; public byte[] wifi_mask; public byte[] wifi_gw;        // 4,4,4
            public int wifi_b_enterprise; public byte[] wifi_user;                        // 16
            public int eth_b_enterprise; public byte[] eth_user; public byte[] eth_password; // 16,32
        }
        [JsonConverter(typeof(CustomJsonConverters.ServiceConfigConverter))]
        public struct SMART_SERVICE_CONFIG_VER2_ALT
        {
            public int b_on_usb_spool, b_on_net_spool, b_on_net_sdk;
            public int net_spool_port, net_spool_timeout;
            public int net_sdk_b_ssl, net_sdk_b_user_auth, net_sdk_b_cardout;
            public int net_sdk_port, net_sdk_timeout, log_level, b_on_flashusb_monitor, b_on_snmp;
            public short v3_auth, v3_encr;
            public byte[] v3_id, v3_pw, v3_key;  // 16 each
            public byte b_on_tftp, b_on_telnet, b_on_prn_dump;
        }
        [JsonConverter(typeof(CustomJsonConverters.OCPConfigConverter))]
        public struct SMART_OCP_CONFIG_VER3_ALT
        {
            public int b_on_net_ocp, net_ocp_b_terminal, net_ocp_b_ssl, net_ocp_b_user_auth, net_ocp_b_cardout;
            public int net_ocp_port, net_ocp_timeout, b_on_net_lpd, net_lpd_port, net_lpd_timeout, b_on_net_lpdgate;
        }
        [JsonConverter(typeof(CustomJsonConverters.CloudConfigConverter))]
        public struct SMART_CLOUD_CONFIG
        {
            public int b_on_net_cloud; public byte[] host;  // 32
            public int tunnel_port, report_port, report_period;
            public byte[] printer_id, password;             // 32,32
        }
        [JsonConverter(typeof(CustomJsonConverters.SotiConfigConverter))]
        public struct SMART_SOTI_CONFIG_VER1
        {
            public int b_on_net_soti; public byte[] host; public int port; public int qos; public int use_tls;
            public byte[] tenant_id, user_name, password, fs_ca_cert, mqtt_ca_cert, client_cert, client_key, client_key_password; // 32 each
        }

        // ---- printer info (SC2DeviceContext.PrinterInfo) ----
        public struct SMART_PRINTER_INFO { public SMART_PRINTER_STANDARD std; public SMART_PRINTER_OPTIONS opt; }
        public struct SMART_PRINTER_STANDARD { public string name, id; public int pid; }
        public struct SMART_PRINTER_OPTIONS { public string ic1, rf1; }

        // ---- DrawText2 parameter block ----
        public struct DRAWTEXT2INFO
        {
            public int x, y, cx, cy;
            public RotateDegree rotate;
            public int align, color, fontHeight, fontWidth;
            public FONT_OPTION option;
            public byte style;
            public string szFaceName;
        }

        // ---- constants ----
        public const int DEVICE_GETFW_MAINFW = 0;
        public const int DEVICE_GETFW_SF_VERSION = 0x10;
        public const int VR_DEV_ALL = 0;
        public const int ST_LASER_OUTPUT = 1;
        public const int ST_OP_START = 1;
        public enum SMART_CMD : byte { CMD_CUSTOM = 0xF0 }

        // ---- DEVMODE structs (one per device group) ----
        public struct SMART50_DEVMODE { public DEVMODE_PUBLIC devmode; public OEMDEV50 oemdev; public byte[] reserved; }
        public struct SMART51_DEVMODE { public DEVMODE_PUBLIC devmode; public OEMDEV51 oemdev; public byte[] reserved; }
        public struct SMART52_DEVMODE { public DEVMODE_PUBLIC devmode; public OEMDEV52 oemdev; }
        public struct SMART81_DEVMODE { public DEVMODE_PUBLIC devmode; public OEMDEV81 oemdev; }
        // Public part shared by the four DEVMODE structs.
        public struct DEVMODE_PUBLIC
        {
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }
        public struct OEM_EXTRA { public int dwSize, dwSignature, dwVersion; }
        public struct OEMDEV50
        {
            public int dwDocPrintSide;
            public OEM_EXTRA dmOEMExtra;
            public int dwCCMain;
            public int dwCCYellow;
            public int dwCCMagenta;
            public int dwCCCyan;
            public int dwCCBlack;
            public int dwCCOverlay;
            public int dwDocRibbonSplit;
            public int dwDocFlip;
            public int dwBPText;
            public int dwBPDot;
            public int dwBPThreshold;
            public int dwBPDitherDegree;
            public int dwEdgeSize;
            public int dwEjectCard;
            public int dwErase;
            public int dwDocHeatControl;
            public int dwMSTrack1;
            public int dwMSTrack2;
            public int dwMSTrack3;
            public int dwJISTrack;
            public int dwManualEncoding;
            public string strMSTrack1;
            public string strMSTrack2;
            public string strMSTrack3;
            public string strJISTrack;
            public int dwDocSupply;
            public int dwDocTray;
            public int dwDocRibbon;
            public int dwDocResin;
            public int dwDocQuality;
            public int dwDocColor;
            public int dwDocDither;
            public int dwDocMediaFront;
            public int dwDocMediaBack;
            public int dwDocLaminateSide;
            public int reserved;
            public string strDocMediaUserFront;
            public string strDocMediaUserBack;
        }
        public struct OEMDEV51
        {
            public OEM_EXTRA dmOEMExtra;
            public int dwASMain;
            public int dwASYellow;
            public int dwASMagenta;
            public int dwASCyan;
            public int dwASBlack;
            public int dwASOverlay;
            public int dwASCorrectColor;
            public int dwASCorrectMono;
            public int dwASCorrectOverlay;
            public int dwASBPText;
            public int dwASBPDot;
            public int dwASBPThreshold;
            public int dwASBPDitherDegree;
            public int dwASBPResin;
            public int dwASBPResinOnly;
            public int dwASErase;
            public int dwASFastAlignment;
            public int dwASWaitRFUse;
            public int dwASWaitRFSide;
            public int dwASWaitRFPos;
            public int dwASWaitRFTime;
            public int dwASWaitICUse;
            public int dwASWaitICSide;
            public int dwASWaitICPos;
            public int dwASWaitICTime;
            public int dwASResolution;
            public byte[] btAsReserved;
            public int dwIOSupply;
            public int dwIOTray;
            public int dwPrtUse;
            public int dwPrtSide;
            public int dwPrtColorFront;
            public int dwPrtColorBack;
            public int dwPrtFlipFront;
            public int dwPrtFlipBack;
            public int dwPrtMediaFront;
            public int dwPrtMediaBack;
            public string strPrtMediaUserFront;
            public string strPrtMediaUserBack;
            public int dwPrtRibbon;
            public int dwPrtSpeed;
            public int dwPrtQuality;
            public int dwPrtDither;
            public int dwPrtHeatControl;
            public int dwPrtRibbonSplit;
            public int dwPrtAntiAliasing;
            public int dwPrtOptions;
            public byte[] btPrtReserved;
            public int dwLamUse;
            public int dwLamSide;
            public int dwLamOverlay;
            public byte[] btLamReserved;
            public int dwEncUse;
            public int dwEncSide;
            public int dwEncCoer;
            public int dwEncMagRepeat;
            public int dwEncMagFlipBefore;
            public int dwEncMagFlipAfter;
            public int dwEncUseUserOption;
            public int dwEncUserHeadValue;
            public int dwEncFormat1;
            public int dwEncFormat2;
            public int dwEncFormat3;
            public int dwEncFormatJ;
            public int dwEncDensity1;
            public int dwEncDensity2;
            public int dwEncDensity3;
            public int dwEncDensityJ;
            public int dwEncOption1;
            public int dwEncOption2;
            public int dwEncOption3;
            public int dwEncOptionJ;
            public string strEncTrack1;
            public string strEncTrack2;
            public string strEncTrack3;
            public string strEncJISTrack;
            public string strEncMSST1;
            public string strEncMSST2;
            public string strEncMSST3;
            public string strEncMSSTJ;
            public string strEncMSET1;
            public string strEncMSET2;
            public string strEncMSET3;
            public string strEncMSETJ;
            public byte[] btEncReserved;
            public byte[] reserved;
        }
        public struct OEMDEV52
        {
            public OEM_EXTRA dmOEMExtra;
            public int dwASMain;
            public int dwASYellow;
            public int dwASMagenta;
            public int dwASCyan;
            public int dwASBlack;
            public int dwASOverlay;
            public int dwASCorrectColor;
            public int dwASCorrectMono;
            public int dwASCorrectOverlay;
            public int dwASBPText;
            public int dwASBPDot;
            public int dwASBPThreshold;
            public int dwASBPDitherDegree;
            public int dwASBPResin;
            public int dwASBPResinOnly;
            public int dwASErase;
            public int dwASFastAlignment;
            public int dwASWaitRFUse;
            public int dwASWaitRFSide;
            public int dwASWaitRFPos;
            public int dwASWaitRFTime;
            public int dwASWaitICUse;
            public int dwASWaitICSide;
            public int dwASWaitICPos;
            public int dwASWaitICTime;
            public int dwASResolution;
            public byte[] btAsReserved;
            public int dwIOSupply;
            public int dwIOTray;
            public int dwPrtUse;
            public int dwPrtSide;
            public int dwPrtColorFront;
            public int dwPrtColorBack;
            public int dwPrtFlipFront;
            public int dwPrtFlipBack;
            public int dwPrtMediaFront;
            public int dwPrtMediaBack;
            public string strPrtMediaUserFront;
            public string strPrtMediaUserBack;
            public int dwPrtRibbon;
            public int dwPrtSpeed;
            public int dwPrtQuality;
            public int dwPrtDither;
            public int dwPrtHeatControl;
            public int dwPrtRibbonSplit;
            public int dwPrtAntiAliasing;
            public int dwPrtOptions;
            public byte[] btPrtReserved;
            public int dwLamUse;
            public int dwLamSide;
            public int dwLamOverlay;
            public byte[] btLamReserved;
            public int dwEncUse;
            public int dwEncSide;
            public int dwEncCoer;
            public int dwEncMagRepeat;
            public int dwEncMagFlipBefore;
            public int dwEncMagFlipAfter;
            public int dwEncUseUserOption;
            public int dwEncUserHeadValue;
            public int dwEncFormat1;
            public int dwEncFormat2;
            public int dwEncFormat3;
            public int dwEncFormatJ;
            public int dwEncDensity1;
            public int dwEncDensity2;
            public int dwEncDensity3;
            public int dwEncDensityJ;
            public int dwEncOption1;
            public int dwEncOption2;
            public int dwEncOption3;
            public int dwEncOptionJ;
            public string strEncTrack1;
            public string strEncTrack2;
            public string strEncTrack3;
            public string strEncJISTrack;
            public string strEncMSST1;
            public string strEncMSST2;
            public string strEncMSST3;
            public string strEncMSSTJ;
            public string strEncMSET1;
            public string strEncMSET2;
            public string strEncMSET3;
            public string strEncMSETJ;
            public int dwEncJISOption;
            public byte[] btEncReserved;
            public byte[] reserved;
        }
        public struct OEMDEV81
        {
            public OEM_EXTRA dmOEMExtra;
            public int dwASMain;
            public int dwASYellow;
            public int dwASMagenta;
            public int dwASCyan;
            public int dwASBlack;
            public int dwASResin;
            public int dwASCorrectColor;
            public int dwASCorrectMono;
            public int dwASCorrectOverlay;
            public int dwASBPText;
            public int dwASBPDot;
            public int dwASBPThreshold;
            public int dwASBPDitherDegree;
            public int dwASBPResin;
            public int dwASBPResinOnly;
            public int dwASErase;
            public int dwASFastAlignment;
            public int dwASWaitRFUse;
            public int dwASWaitRFSide;
            public int dwASWaitRFPos;
            public int dwASWaitRFTime;
            public int dwASWaitICUse;
            public int dwASWaitICSide;
            public int dwASWaitICPos;
            public int dwASWaitICTime;
            public int dwASResolution;
            public int dwASAllBase;
            public int dwASResinQuality;
            public int dwASResinHighQuality;
            public int dwASContrast;
            public byte[] btAsReserved;
            public int dwIOSupply;
            public int dwIOTray;
            public int dwPrtUse;
            public int dwPrtSide;
            public int dwPrtColorFront;
            public int dwPrtColorBack;
            public int dwPrtFlipFront;
            public int dwPrtFlipBack;
            public int dwPrtMediaFront;
            public int dwPrtMediaBack;
            public string strPrtMediaUserFront;
            public string strPrtMediaUserBack;
            public int dwPrtRibbon;
            public int dwPrtSpeed;
            public int dwPrtQuality;
            public int dwPrtDither;
            public int dwPrtHeatControl;
            public int dwPrtRibbonSplit;
            public int dwPrtAntiAliasing;
            public int dwPrtColorSense;
            public int dwPrtOptions;
            public int dwPrtRetransferTemp;
            public int dwPrtRetransferSpeed;
            public byte[] btPrtReserved;
            public int dwLamUse;
            public int dwLamSide;
            public int dwLamOverlay;
            public byte[] btLamReserved;
            public int dwEncUse;
            public int dwEncSide;
            public int dwEncCoer;
            public int dwEncMagRepeat;
            public int dwEncMagFlipBefore;
            public int dwEncMagFlipAfter;
            public int dwEncUseUserOption;
            public int dwEncUserHeadValue;
            public int dwEncFormat1;
            public int dwEncFormat2;
            public int dwEncFormat3;
            public int dwEncFormatJ;
            public int dwEncDensity1;
            public int dwEncDensity2;
            public int dwEncDensity3;
            public int dwEncDensityJ;
            public int dwEncOption1;
            public int dwEncOption2;
            public int dwEncOption3;
            public int dwEncOptionJ;
            public string strEncTrack1;
            public string strEncTrack2;
            public string strEncTrack3;
            public string strEncJISTrack;
            public string strEncMSST1;
            public string strEncMSST2;
            public string strEncMSST3;
            public string strEncMSSTJ;
            public string strEncMSET1;
            public string strEncMSET2;
            public string strEncMSET3;
            public string strEncMSETJ;
            public int dwEncJISOption;
            public byte[] btEncReserved;
            public byte[] reserved;
        }
    }
}

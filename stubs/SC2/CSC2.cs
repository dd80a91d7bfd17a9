// Stand-in for the printer maker's device SDK (namespace SC2) and for the printer behind it.
// Not the maker's code: written from the callers in src/. It simulates one SMART-81 printer, listed
// twice: on USB and reached over the network.
// The printer's state is shared by every CSC2 object in the process, as one device would be.
// This file: discovery, open/close, status words, card moves, drawing and printing, info queries.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SC2
{
    public partial class CSC2
    {
        private const uint OK = 0;
        private const uint E_NOT_OPENED = (uint)SMART_ERROR.ERR_NOTOPENED;
        private const uint E_INVALID = (uint)SMART_ERROR.ERR_INVALID_ARGUMENT;
        private const uint E_NO_DEVICE = (uint)SMART_ERROR.ERR_NOCONNECTION;
        private const uint E_NO_CARD = 0x8000000A;      // no card in the printer
        private const uint E_NO_PRINT_DATA = 0x80000019;

        private const string DeviceDesc = "SMART-81";
        private const string NetDeviceDesc = "SMART-81-NET";
        private const int DevicePid = 0x0081;
        private const string RfReaderName = "SIM Contactless Reader 0";
        private const string IcReaderName = "SIM Contact Reader 0";
        private const string SimReaderName = "SIM SAM Reader 0";

        private enum CardPos { None, Inside, RF, IC }

        /// <summary>The one simulated printer; every CSC2 object talks to it.</summary>
        private sealed class Printer
        {
            public bool Opened;
            public bool NetConnected;
            public CardPos Card;
            public bool Flipped;
            public int RibbonRemain = 250;
            public int Printed;
            public readonly List<string>[] Doc = { new List<string>(), new List<string>() };
            public readonly List<string> PrintLog = new List<string>();
            public readonly Dictionary<int, int> Config = new Dictionary<int, int> { { 6, 1 }, { 14, 0 } };
            public object Devmode;
        }

        private static readonly Printer P = new Printer();

        public CSC2() { }

        private static uint Need() => P.Opened ? OK : E_NOT_OPENED;

        private static bool IsOurs(string desc) => desc == DeviceDesc || desc == NetDeviceDesc;

        // ---- discovery, open and close ----

        public uint GetDeviceList(ref PRINTERLIST deviceList, int connect_option)
        {
            // In this stub the list is fixed: the same two entries come back whatever
            // connect_option asks for and whether or not any printer is attached, where the SDK
            // reports the printers it actually finds.
            deviceList.n = 2;
            deviceList.item = new[]
            {
                new PRINTERITEM { name = DeviceDesc, id = "SIM81-0001", dev = "USB", desc = DeviceDesc, pid = DevicePid },
                new PRINTERITEM { name = NetDeviceDesc, id = "SIM81-0001", dev = "NET", desc = NetDeviceDesc, pid = DevicePid }
            };
            return OK;
        }

        public SMART_DEVGROUP GetDeviceGroup(int pid)
        {
            switch (pid)
            {
                case 0: return SMART_DEVGROUP.GROUP_NOT_CONNECT;
                case 0x0030: return SMART_DEVGROUP.GROUP_SMART30;
                case 0x0031: return SMART_DEVGROUP.GROUP_SMART31;
                case 0x0032: return SMART_DEVGROUP.GROUP_SMART32;
                case 0x0050: return SMART_DEVGROUP.GROUP_SMART50;
                case 0x0051: return SMART_DEVGROUP.GROUP_SMART51;
                case 0x0052: return SMART_DEVGROUP.GROUP_SMART52;
                case 0x0062: return SMART_DEVGROUP.GROUP_SMART62;
                case 0x0081: return SMART_DEVGROUP.GROUP_SMART81;
                case 0x0181: return SMART_DEVGROUP.GROUP_SMART81H;
                case 0x0281: return SMART_DEVGROUP.GROUP_SMART81PLUS;
                default: return SMART_DEVGROUP.GROUP_UNKNOWN;
            }
        }

        public uint GetDeviceInfo(ref PRINTERINFO devInfo, string devdesc)
        {
            if (!IsOurs(devdesc)) return E_NO_DEVICE;
            devInfo.std.dev_type = (int)(devdesc == NetDeviceDesc ? DEVTYPE.DEVTYPE_NET : DEVTYPE.DEVTYPE_USB);
            devInfo.std.pid = DevicePid;
            devInfo.std.usb.is_bridge = false;
            devInfo.opt.ic1 = IcReaderName;
            devInfo.opt.ic2 = SimReaderName;
            return OK;
        }

        public uint GetDeviceInfo(ref SmartComm2.SMART_PRINTER_INFO printerInfo, string devdesc)
        {
            if (!IsOurs(devdesc)) return E_NO_DEVICE;
            printerInfo.std.name = devdesc;
            printerInfo.std.id = "SIM81-0001";
            printerInfo.std.pid = DevicePid;
            printerInfo.opt.ic1 = IcReaderName;
            printerInfo.opt.rf1 = RfReaderName;
            return OK;
        }

        private static uint Open(string desc)
        {
            if (!IsOurs(desc)) return E_NO_DEVICE;
            P.Opened = true;
            return OK;
        }

        public uint OpenDevice(string DeviceDescription) => Open(DeviceDescription);
        public uint DCLOpenDevice(string DeviceDescription, int open_type) => Open(DeviceDescription);
        public uint DCLOpenDevice2Ex(string DeviceDescription, int open_type) => Open(DeviceDescription);

        public uint CloseDevice() => DCLCloseDevice();

        public uint DCLCloseDevice()
        {
            P.Opened = false;
            P.NetConnected = false;
            return OK;
        }

        /// <summary>
        /// Only the server name and port are checked here: the user id and password are ignored and
        /// no server is contacted, whereas a real cloud login authenticates those credentials with
        /// the server.
        /// </summary>
        public uint CloudLogin(string cloud_server, ushort port, string cloud_userid, string cloud_userpass)
            => string.IsNullOrEmpty(cloud_server) || port == 0 ? E_INVALID : OK;

        public uint CloudLogout() => OK;

        public uint Reboot()
        {
            uint r = Need();
            if (r == OK) { P.Card = CardPos.None; P.Opened = false; P.NetConnected = false; }
            return r;
        }

        // ---- status words ----
        // Busy bits stay clear. A card in the printer sets the card-present bit of each group's
        // word (the bits SC2CoreService.Helpers.cs IsDetectCard tests); on 81, bit 32 means "card at RF".

        private static SMSTATX2 Status()
        {
            var s = new SMSTATX2();
            if (P.Card != CardPos.None)
            {
                s.s50.status = 1UL << 20;
                s.s51.status = 1UL << 18;
                s.s52.ms2 = 1UL << 32;
                s.s81.ms = 1UL << 41;
                if (P.Card == CardPos.RF) s.s81.ms |= 1UL << 32;
            }
            return s;
        }

        public uint GetStatus(ref ulong status)
        {
            uint r = Need();
            if (r == OK) status = Status().s81.ms;
            return r;
        }

        public uint GetStatus(ref SMSTATX2 statusX2) => GetX2Status(ref statusX2);

        public uint GetX2Status(ref SMSTATX2 x2_status)
        {
            uint r = Need();
            if (r == OK) x2_status = Status();
            return r;
        }

        public uint GetStatus81(ulong[] result)
        {
            uint r = Need();
            if (r != OK) return r;
            if (result == null || result.Length < 2) return E_INVALID;
            var s = Status();
            result[0] = s.s81.ms;
            result[1] = s.s81.ef;
            return OK;
        }

        public uint GetFlipStatus(ref ulong status) { uint r = Need(); if (r == OK) status = P.Flipped ? 1UL : 0UL; return r; }
        public uint GetLamiStatus(ref ulong status) { uint r = Need(); if (r == OK) status = 0; return r; }
        public uint GetBRStatus(ref ulong status) { uint r = Need(); if (r == OK) status = 0; return r; }
        public uint ClearStatus() => Need();

        public uint ExGetStatus2(ref SMSTAT1_S81 sm, ref PRINTER_STATUS_EXTENDED ex_ps)
        {
            uint r = Need();
            if (r == OK)
                ex_ps.film = new EXT_FILM { type = 1, max = 250, curr = P.RibbonRemain, maker = 1 };
            return r;
        }

        public uint ExGetLamiStatus(ref ulong opts, ref LAMINATOR_STATUS_EXTENDED ex_ps)
        {
            uint r = Need();
            if (r != OK) return r;
            opts = 0;
            ex_ps.machine = new EXT_MACHINE { model = 0x4C31, vendor = 1, region = 1 };   // "L1"
            ex_ps.film = new EXT_FILM { model = 0x4631, vendor = 1, region = 1, type = 1, max = 500, curr = 500, maker = 1 };
            return OK;
        }

        // ---- card movement ----

        private static uint MoveTo(CardPos pos)
        {
            uint r = Need();
            if (r == OK) P.Card = pos;
            return r;
        }

        private static uint Out()
        {
            uint r = Need();
            if (r != OK) return r;
            if (P.Card == CardPos.None) return E_NO_CARD;
            P.Card = CardPos.None;
            P.Flipped = false;
            NewCard();
            return OK;
        }

        public uint CardIn() => MoveTo(CardPos.Inside);
        public uint CardInBack() => MoveTo(CardPos.Inside);
        public uint CardEject() => Out();
        public uint CardEjectBin() => Out();
        public uint CardOut2(int imagetype) => Out();
        public uint CardOutBack() => Out();
        public uint CardOutFront() => Out();

        /// <summary>SmartMove positions 0-7: 2 and 7 are the contact position, 3 and 6 RF, the
        /// others inside the printer.</summary>
        public uint Move(int setcode)
        {
            uint r = Need();
            if (r != OK) return r;
            if (setcode < 0 || setcode > 7) return E_INVALID;
            if (P.Card == CardPos.None) return E_NO_CARD;
            P.Card = setcode == 2 || setcode == 7 ? CardPos.IC : setcode == 3 || setcode == 6 ? CardPos.RF : CardPos.Inside;
            return OK;
        }

        public uint MoveSensor(int sensor_type, int detection_method, int speed, int detection_count)
        {
            switch ((MOVESET_SENSOR)sensor_type)
            {
                case MOVESET_SENSOR.MOVESET_SENSOR_FROM_BACK_TO_RF:
                case MOVESET_SENSOR.MOVESET_SENSOR_RF_TO_RF: return MoveTo(CardPos.RF);
                case MOVESET_SENSOR.MOVESET_SENSOR_FROM_BACK_TO_IC:
                case MOVESET_SENSOR.MOVESET_SENSOR_RF_TO_IC: return MoveTo(CardPos.IC);
                default: return MoveTo(CardPos.Inside);
            }
        }

        private static uint Turn()
        {
            uint r = Need();
            if (r != OK) return r;
            if (P.Card == CardPos.None) return E_NO_CARD;
            P.Flipped = !P.Flipped;
            return OK;
        }

        public uint Flip() => Turn();
        public uint Rotate180(int iFlipFlag) => Turn();
        public uint IsFlippable(ref bool isFlippable) { uint r = Need(); if (r == OK) isFlippable = true; return r; }
        public uint AutoLaminate() => P.Card == CardPos.None ? (Need() == OK ? E_NO_CARD : E_NOT_OPENED) : Need();
        public uint DoCleaning() => Need();

        // ---- drawing and printing: objects are recorded per side (layer 0 front, 1 back) ----

        private static uint Draw(byte layer, string what)
        {
            uint r = Need();
            if (r != OK) return r;
            if (layer > 1) return E_INVALID;
            lock (P) P.Doc[layer].Add(what);
            return OK;
        }

        public uint DrawText2(byte layer, byte mode, SmartComm2.DRAWTEXT2INFO dTextInfo, string strText)
            => Draw(layer, $"text {dTextInfo.x},{dTextInfo.y},{dTextInfo.cx},{dTextInfo.cy} {strText}");
        public uint DrawBarcode(byte layer, byte mode, int x, int y, int w, int h, int bgColor, string type, int textSize, string data, string extern_data)
            => Draw(layer, $"barcode {x},{y},{w},{h} {type} {data}");
        public uint DrawLine(byte layer, byte mode, int x, int y, int w, int h, int thickness, int lineStyle, int iColor)
            => Draw(layer, $"line {x},{y},{w},{h}");
        public uint DrawRect(byte layer, byte mode, int x, int y, int w, int h, int iColor)
            => Draw(layer, $"rect {x},{y},{w},{h}");
        public uint DrawImage(byte layer, byte mode, int x, int y, int w, int h, string image)
            => string.IsNullOrEmpty(image) ? E_INVALID : Draw(layer, $"image {x},{y},{w},{h}");
        public uint DrawImage2(byte layer, byte mode, int x, int y, int w, int h, int flipMode, byte compressType, string image)
            => string.IsNullOrEmpty(image) ? E_INVALID : Draw(layer, $"image {x},{y},{w},{h}");

        /// <summary>Drops the document being drawn (InitPrinter starts with it).</summary>
        public uint CloseDocument()
        {
            lock (P) { P.Doc[0].Clear(); P.Doc[1].Clear(); }
            return OK;
        }

        /// <summary>Prints the given sides of the current document on the card in the printer.</summary>
        private static uint PrintSides(bool front, bool back)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (P)
            {
                if (P.Doc[0].Count + P.Doc[1].Count == 0) return E_NO_PRINT_DATA;
                if (P.Card == CardPos.None) P.Card = CardPos.Inside;
                if (front) P.PrintLog.Add("front: " + string.Join("; ", P.Doc[0]));
                if (back) P.PrintLog.Add("back: " + string.Join("; ", P.Doc[1]));
                P.Printed++;
                if (P.RibbonRemain > 0) P.RibbonRemain--;
            }
            return OK;
        }

        /// <summary>Feeds a card, prints the document, ejects the card and closes the document.</summary>
        public uint Print()
        {
            uint r = PrintSides(true, P.Doc[1].Count > 0);
            if (r != OK) return r;
            P.Card = CardPos.None;
            P.Flipped = false;
            NewCard();
            return CloseDocument();
        }

        public uint DoPrint() => PrintSides(true, P.Doc[1].Count > 0);
        public uint DCLPrint(int side) => PrintSides(side != 2, side != 0);
        public uint SBSStart() => Need();
        public uint SBSEnd() => Need();

        /// <summary>A blank card-sized (CR80 at 300 dpi) bitmap for the page.</summary>
        public uint GetPreviewBitmap(byte page, ref Bitmap bitmap)
        {
            if (page > 1) return E_INVALID;
            bitmap = new Bitmap(1012, 638);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
            return OK;
        }

        // ---- information ----

        public uint GetSerial(ref string value) { uint r = Need(); if (r == OK) value = "SIM81-0001"; return r; }
        public uint GetHeadSerial(ref string value) { uint r = Need(); if (r == OK) value = "HEAD-0001"; return r; }

        public uint GetHeadInfo(ref string szSerial, ref int nRegister)
        {
            uint r = Need();
            if (r == OK) { szSerial = "HEAD-0001"; nRegister = 3000; }
            return r;
        }

        public uint GetVersion(ref string value, int flags)
        {
            uint r = Need();
            if (r == OK) value = (flags & SmartComm2.DEVICE_GETFW_SF_VERSION) != 0 ? "SF 1.0.0" : "1.0.0";
            return r;
        }

        public uint GetLamiVersion(ref string value, int flags) { uint r = Need(); if (r == OK) value = "L 1.0.0"; return r; }

        public uint GetRibbonInfo(ref int type, ref int max, ref int remain, ref int grade)
        {
            uint r = Need();
            if (r == OK) { type = 0; max = 250; remain = P.RibbonRemain; grade = 1; }
            return r;
        }

        public uint GetRibbonRemain(ref int remain) { uint r = Need(); if (r == OK) remain = P.RibbonRemain; return r; }
        public uint GetRibbonType(ref int value) { uint r = Need(); if (r == OK) value = 0; return r; }

        public uint GetTemperature(ref int nCurTemp, ref int nCurTemp2)
        {
            uint r = Need();
            if (r == OK) { nCurTemp = 40; nCurTemp2 = 30; }
            return r;
        }

        public uint GetVRInfo(int device_type, ref int status, ref int result)
        {
            uint r = Need();
            if (r == OK) { status = 0; result = 0; }
            return r;
        }

        public uint GetConfig(int item, ref int value)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (P) P.Config.TryGetValue(item, out value);
            return OK;
        }

        /// <summary>Stores a config item: the first argument is the item key, the second its value.</summary>
        public uint SetConfig(int item, int value)
        {
            uint r = Need();
            if (r == OK) lock (P) P.Config[item] = value;
            return r;
        }

        public uint ToggleTestMode() => Need();
        public uint ToggleRunTest(int test_id, int test_op, int test_data_1, int test_data_2, int test_data_3, int test_data_4) => Need();

        // ---- printer settings: what was set is read back ----

        private static uint GetDm<T>(ref T dm) where T : struct
        {
            uint r = Need();
            if (r == OK && P.Devmode is T stored) dm = stored;
            return r;
        }

        private static uint SetDm<T>(T dm) where T : struct
        {
            uint r = Need();
            if (r == OK) P.Devmode = dm;
            return r;
        }

        public uint GetPrinterSettings(ref SmartComm2.SMART50_DEVMODE current_devmode) => GetDm(ref current_devmode);
        public uint GetPrinterSettings2(ref SmartComm2.SMART51_DEVMODE devmode51) => GetDm(ref devmode51);
        public uint GetPrinterSettings2(ref SmartComm2.SMART52_DEVMODE devmode52) => GetDm(ref devmode52);
        public uint GetPrinterSettings2(ref SmartComm2.SMART81_DEVMODE devmode81) => GetDm(ref devmode81);
        public uint SetPrinterSettings(SmartComm2.SMART50_DEVMODE current_devmode) => SetDm(current_devmode);
        public uint SetPrinterSettings2(SmartComm2.SMART51_DEVMODE devmode51) => SetDm(devmode51);
        public uint SetPrinterSettings2(SmartComm2.SMART52_DEVMODE devmode52) => SetDm(devmode52);
        public uint SetPrinterSettings2(SmartComm2.SMART81_DEVMODE devmode81) => SetDm(devmode81);
    }
}

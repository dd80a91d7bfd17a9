// Stand-in for the printer maker's device SDK (namespace SC70) and for the card printer behind it.
// Written from the callers in src/ only; it talks to no hardware. One simulated USB printer made
// of modules: 0x11 input hopper, 0x41 printer, 0x62 chip decoder (contactless + contact reader),
// 0x61 output with reject bin, 0x71 laminator. Every call returns 0 on success or an error code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SC70
{
    public partial class CSM70
    {
        // Error values as in src/SM_GeneralError.cs.
        private const uint OK = 0;
        private const uint ERR_NOT_OPENED = 0x8000002A;
        private const uint ERR_NO_DEVICE = 0x80000003;
        private const uint ERR_BAD_MODULE = 0x80000001;
        private const uint ERR_BAD_PARAM = 0x80000004;
        private const uint ERR_NO_CARD = 0x8000000A;
        private const uint ERR_CARD_INSIDE = 0x80000009;
        private const uint ERR_NO_RIBBON = 0x8000001D;
        private const uint ERR_NO_JOB = 0x80000019;
        private const uint ERR_NO_POWER = 0x80000006;
        private const uint ERR_UNSUPPORTED = 0x80000041;
        /// <summary>What the IsReady* waits treat as failure; anything else but 0 keeps them polling.</summary>
        private const uint NOT_READY_FAIL = 0xFFFFFFFF;

        private const string DEVICE_DESC = "SMART-70";
        private const int DEVICE_PID = 0x7000;
        private const long MANUAL_MODE = 0x40000000;
        private const byte MOD_INPUT = 0x11, MOD_PRINTER = 0x41, MOD_OUTPUT = 0x61, MOD_DECODER = 0x62, MOD_LAMINATOR = 0x71;
        private static readonly byte[] Modules = { MOD_INPUT, MOD_PRINTER, MOD_DECODER, MOD_OUTPUT, MOD_LAMINATOR };

        private const int RIBBON_TYPE = 1;      // a colour ribbon; types 3 to 6 would refuse panel 1
        private const int RIBBON_FULL = 250;

        // The preemption flag, card position and counters, and the drawing and print records below
        // are the printer's own state; the callers never read them back (no call for it exists).
        private bool opened;
        private bool preempted;
        private readonly HashSet<byte> manual = new HashSet<byte>();

        /// <summary>Where the card is: module ID (0 = no card inside) and position or gate in it.</summary>
        private byte cardModule;
        private int cardPosition;
        private int cardsOut, cardsBinned;

        private readonly Dictionary<byte, SmartComm70.SMART70_DEVMODE> settings = new Dictionary<byte, SmartComm70.SMART70_DEVMODE>();
        private int ribbonRemain = RIBBON_FULL;

        /// <summary>Drawing record of the open document, one line per object.</summary>
        private List<string> document = new List<string>();
        private List<string> spooled;
        private readonly Queue<(int id, List<string> doc, int sides)> jobs = new Queue<(int, List<string>, int)>();
        private readonly List<List<string>> printed = new List<List<string>>();
        private int nextJobId = 1;
        private IntPtr finCallback = IntPtr.Zero;

        public CSM70()
        {
        }

        // ---- discovery, open and close

        public uint GetDeviceList(ref SM7PRINTERLIST list, int connect_option)
        {
            // The one printer is listed whatever the connect option.
            list.n = 1;
            list.item = new[] { new SM7PRINTERITEM { name = DEVICE_DESC, id = "S70-SIM-0001", dev = "USB001", desc = DEVICE_DESC, pid = DEVICE_PID } };
            return OK;
        }

        public uint GetDeviceInfo(ref SM7PRINTERINFO psinfo, string DeviceDescription)
        {
            if (DeviceDescription != DEVICE_DESC)
                return ERR_NO_DEVICE;
            psinfo.std = new SM7_STD
            {
                name = DEVICE_DESC, id = "S70-SIM-0001", dev = "USB001", dev_type = 1, pid = DEVICE_PID,
                usb = new SM7_USB { port = "USB001", link = "USB2.0", is_bridge = false },
                net = new SM7_NET { ver = "", ip = "", port = 0, is_ssl = false },
            };
            psinfo.opt = new SM7_OPT { is_dual = false, ic1 = "Simulated Contact Reader 0", rf1 = "Simulated Contactless Reader 0" };
            return OK;
        }

        public uint DCLOpenDevice(string DeviceDescription, int connect_option)
        {
            if (DeviceDescription != DEVICE_DESC)
                return ERR_NO_DEVICE;
            opened = true;
            return OK;
        }

        public uint DCLCloseDevice()
        {
            if (!opened)
                return ERR_NOT_OPENED;
            opened = false;
            preempted = false;
            manual.Clear();
            ChipsOff();
            return OK;
        }

        public uint GetModules(ref byte[] result_data)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            result_data = (byte[])Modules.Clone();
            return OK;
        }

        /// <summary>0 when the device is open and the module is one of its modules.</summary>
        private uint Check(byte mod_id)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            return Array.IndexOf(Modules, mod_id) >= 0 ? OK : ERR_BAD_MODULE;
        }

        // ---- status, modes and preemption

        public uint GetStatus(byte mod_id, ref long func_status)
        {
            uint err = Check(mod_id);
            if (err == OK)
                func_status = manual.Contains(mod_id) ? MANUAL_MODE : 0;
            return err;
        }

        public uint ManualMode(byte mod_id, bool on)
        {
            uint err = Check(mod_id);
            if (err != OK)
                return err;
            if (on)
                manual.Add(mod_id);
            else
                manual.Remove(mod_id);
            return OK;
        }

        public uint RequestPreemption()
        {
            if (!opened)
                return ERR_NOT_OPENED;
            preempted = true;
            return OK;
        }

        public uint ReleasePreemption()
        {
            if (!opened)
                return ERR_NOT_OPENED;
            preempted = false;
            return OK;
        }

        public uint GetVRInfo(byte mod_id, int Control_value, ref int Major, ref int Minor)
        {
            uint err = Check(mod_id);
            if (err != OK)
                return err;
            Major = 1;
            Minor = mod_id & 0x0F;
            return OK;
        }

        // ---- card moves

        public uint CardIn(byte mod_id, int eject_position, int timeout)
        {
            uint err = Check(mod_id);
            if (err != OK)
                return err;
            if (cardModule != 0)
                return ERR_CARD_INSIDE;
            NewCard();
            cardModule = mod_id;
            cardPosition = eject_position;
            return OK;
        }

        public uint CardMove(byte from_mod_id, byte from_position, byte to_mod_id, byte to_position, int timeout)
        {
            uint err = Check(from_mod_id);
            if (err == OK)
                err = Check(to_mod_id);
            if (err != OK)
                return err;
            // From the input module with no card inside, a new card is taken from the hopper.
            if (cardModule == 0 && from_mod_id != MOD_INPUT)
                return ERR_NO_CARD;
            if (cardModule != 0 && cardModule != from_mod_id)
                return ERR_NO_CARD;
            if (cardModule == 0)
                NewCard();
            cardModule = to_mod_id;
            cardPosition = to_position;
            return OK;
        }

        public uint CardMovePosition(byte mod_id, int gate)
        {
            uint err = Check(mod_id);
            if (err != OK)
                return err;
            if (cardModule == 0)
                return ERR_NO_CARD;
            cardModule = mod_id;
            cardPosition = gate;
            return OK;
        }

        public uint CardEject(byte mod_id)
        {
            uint err = Check(mod_id);
            if (err != OK)
                return err;
            if (cardModule == 0)
                return ERR_NO_CARD;
            CardLeaves();
            cardsOut++;
            return OK;
        }

        public uint CardEjectBin(byte mod_id, byte bin_mod_id)
        {
            uint err = Check(mod_id);
            if (err == OK)
                err = Check(bin_mod_id);
            if (err != OK)
                return err;
            if (cardModule == 0)
                return ERR_NO_CARD;
            CardLeaves();
            cardsBinned++;
            return OK;
        }

        private void CardLeaves()
        {
            cardModule = 0;
            cardPosition = 0;
            ChipsOff();
        }

        // ---- readiness waits (the callers poll these until 0 or 0xFFFFFFFF)

        public uint IsReadyInsertJob(ref uint func_result)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            func_result = 0;
            return OK;
        }

        public uint IsReadySpoolPrint(int module)
        {
            return opened ? OK : NOT_READY_FAIL;
        }

        public uint IsReadyToEject(byte module, byte module_out, int flag)
        {
            if (Check(module) != OK)
                return NOT_READY_FAIL;
            return module_out == 0xFF || Check(module_out) == OK ? OK : NOT_READY_FAIL;
        }

        // ---- printer settings and ribbon

        public uint GetPrinterSettings(byte mod_id, ref SmartComm70.SMART70_DEVMODE smart70_dm)
        {
            uint err = CheckPrinter(mod_id);
            if (err != OK)
                return err;
            if (!settings.TryGetValue(mod_id, out var dm))
                dm = DefaultSettings();
            smart70_dm = Copy(dm);
            return OK;
        }

        public uint SetPrinterSettings(byte mod_id, SmartComm70.SMART70_DEVMODE smart70_dm)
        {
            uint err = CheckPrinter(mod_id);
            if (err != OK)
                return err;
            if (smart70_dm.oemdev.dwPrtSide < 0 || smart70_dm.oemdev.dwPrtSide > 2)
                return ERR_BAD_PARAM;
            settings[mod_id] = Copy(smart70_dm);
            return OK;
        }

        private uint CheckPrinter(byte mod_id)
        {
            uint err = Check(mod_id);
            return err == OK && (mod_id & 0xF0) != 0x40 ? ERR_BAD_MODULE : err;
        }

        private static SmartComm70.SMART70_DEVMODE DefaultSettings()
        {
            var dm = new SmartComm70.SMART70_DEVMODE { reserved = new byte[564] };
            dm.devmode.dmDeviceName = DEVICE_DESC;
            dm.devmode.dmOrientation = 2;
            dm.devmode.dmPrintQuality = 300;
            dm.devmode.dmYResolution = 300;
            dm.devmode.dmCopies = 1;
            dm.devmode.dmColor = 2;
            dm.oemdev.dwPrtSide = 0;
            dm.oemdev.dwPrtUse = 1;
            dm.oemdev.dwPrtRibbon = RIBBON_TYPE;
            dm.oemdev.reserved = new byte[32];
            return dm;
        }

        /// <summary>Copies the struct with its byte arrays, so the caller and the device do not share them.</summary>
        private static SmartComm70.SMART70_DEVMODE Copy(SmartComm70.SMART70_DEVMODE dm)
        {
            dm.reserved = (byte[])dm.reserved?.Clone();
            dm.oemdev.reserved = (byte[])dm.oemdev.reserved?.Clone();
            return dm;
        }

        /// <summary>The ribbon sits in the printer; any module of the open device reports it.</summary>
        public uint GetRibbonType(byte mod_id, ref int ribbon_type)
        {
            uint err = Check(mod_id);
            if (err == OK)
                ribbon_type = RIBBON_TYPE;
            return err;
        }

        public uint GetRibbonRemain(byte mod_id, ref int remain)
        {
            uint err = Check(mod_id);
            if (err == OK)
                remain = ribbonRemain;
            return err;
        }

        // ---- drawing and printing

        public uint CloseDocument()
        {
            if (!opened)
                return ERR_NOT_OPENED;
            document = new List<string>();
            return OK;
        }

        public uint DrawText2(byte page, byte panel, SmartComm70.DT2INFO DT2, string textdata)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (page > 1 || textdata == null)
                return ERR_BAD_PARAM;
            document.Add($"text page={page} panel={panel} x={DT2.x} y={DT2.y} cx={DT2.cx} cy={DT2.cy} align={DT2.align} " +
                         $"color={DT2.color:X6} font={DT2.szFaceName} style={DT2.style} size={DT2.fontHeight} \"{textdata}\"");
            return OK;
        }

        public uint DrawImage(byte page, byte panel, int x, int y, int cx, int cy, string image_path)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (page > 1 || !File.Exists(image_path))
                return ERR_BAD_PARAM;
            document.Add($"image page={page} panel={panel} x={x} y={y} cx={cx} cy={cy} bytes={new FileInfo(image_path).Length}");
            return OK;
        }

        /// <summary>A blank white card at the printer's resolution, turned with the orientation.</summary>
        public uint GetPreviewBitmap(byte page, ref Bitmap bitmap)
        {
            uint err = CheckPrinter(MOD_PRINTER);
            if (err != OK)
                return err;
            if (page > 1)
                return ERR_BAD_PARAM;
            var dm = new SmartComm70.SMART70_DEVMODE();
            GetPrinterSettings(MOD_PRINTER, ref dm);
            int dpi = dm.devmode.dmPrintQuality > 0 ? dm.devmode.dmPrintQuality : 300;
            int w = (int)Math.Round(85.6 / 25.4 * dpi), h = (int)Math.Round(53.98 / 25.4 * dpi);
            if (dm.devmode.dmOrientation == 1)
                (w, h) = (h, w);
            try
            {
                var bmp = new Bitmap(w, h);
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bitmap = bmp;
            }
            catch (Exception e) when (e is PlatformNotSupportedException || e is TypeInitializationException)
            {
                return ERR_UNSUPPORTED;   // System.Drawing works on Windows only
            }
            return OK;
        }

        /// <summary>Prints the open document as one job.</summary>
        public uint Print()
        {
            return AddJob(document, out _);
        }

        public uint PrintJob(int mode, ref int func_result)
        {
            uint err = AddJob(document, out int id);
            if (err == OK)
                func_result = id;
            return err;
        }

        /// <summary>isheld 1 keeps the job until CheckSpoolPrint; otherwise it prints at once.</summary>
        public uint SpoolPrint(int isheld)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (isheld != 1)
                return AddJob(document, out _);
            spooled = document;
            document = new List<string>();
            return OK;
        }

        /// <summary>should_print 0 drops the held job; anything else prints it.</summary>
        public uint CheckSpoolPrint(int should_print)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (spooled == null)
                return ERR_NO_JOB;
            var doc = spooled;
            spooled = null;
            return should_print == 0 ? OK : AddJob(doc, out _);
        }

        private uint AddJob(List<string> doc, out int id)
        {
            id = 0;
            if (!opened)
                return ERR_NOT_OPENED;
            int sides = settings.TryGetValue(MOD_PRINTER, out var dm) && dm.oemdev.dwPrtSide == 2 ? 2 : 1;
            int queued = 0;
            foreach (var job in jobs)
                queued += job.sides;
            if (ribbonRemain - queued < sides)
                return ERR_NO_RIBBON;
            id = nextJobId++;
            jobs.Enqueue((id, doc, sides));
            if (doc == document)
                document = new List<string>();
            return OK;
        }

        /// <summary>Each query finishes the oldest job, so remain counts down to 0.</summary>
        public uint GetJobInfo(ref SmartComm70.JOBINFO info)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (jobs.Count > 0)
            {
                var job = jobs.Dequeue();
                ribbonRemain -= job.sides;
                printed.Add(job.doc);
                NotifyFinished();
            }
            info.remain = jobs.Count;
            return OK;
        }

        public uint SetFinCallback(IntPtr pfnCallback)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            finCallback = pfnCallback;
            return OK;
        }

        private void NotifyFinished()
        {
            if (finCallback == IntPtr.Zero)
                return;
            var callback = Marshal.GetDelegateForFunctionPointer<SmartComm70.S70CBPROC>(finCallback);
            IntPtr param = Marshal.AllocHGlobal(Marshal.SizeOf<SmartComm70.S70CBParam>());
            try
            {
                Marshal.StructureToPtr(new SmartComm70.S70CBParam(), param, false);
                callback(param);
            }
            finally
            {
                Marshal.FreeHGlobal(param);
            }
        }
    }
}

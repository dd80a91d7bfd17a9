/*
 * Exposes a card printer, driven through the native CSM70 wrapper, as methods that take positional
 * arguments in a JsonArray and report back through a uint code and ref strings. Most of these
 * methods read an argument only when its slot exists and is not JSON null, and otherwise keep a
 * default. They then make one or a few native calls and return 0 on success, or the native code
 * with a short console_msg. DCLOpenDevice finds and opens the device and sorts its module IDs into
 * the mod* fields, which hold 0xff until then and serve as default targets for card moves, chip
 * exchanges and printer settings. Open state, print side, connection type and similar facts live
 * in the bound session's context and are written by DCLOpenDevice, InitPrinter and
 * SetPrinterSettings. Longer flows chain calls in order: preemption and manual mode around a job
 * (SBSStart, then SBSEnd), settings before DrawText and DrawImage, and polling waits that sleep
 * between native queries.
 */
using SC70;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.IO;
using System.IO.Enumeration;
using System.Text.Json.Serialization;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;
using System.Drawing.Imaging;
using System.Drawing;
using System.Collections.Immutable;
using System.Net.NetworkInformation;
using System.Reflection;


namespace TelriRio
{
    public class SmartComm70Service
    {
        /// <summary>
        /// Module IDs reported by the device. All are 0xff until DCLOpenDevice sorts the GetModules
        /// list into them by high nibble. mod1 is the default target for most card and chip calls,
        /// modP1 for printer settings and ribbon checks, modI for card-move sources and spool
        /// readiness, and modF for the bin used by CardEjectBin. A field left at 0xff means the
        /// opened device reported no module of that class.
        /// </summary>
        private byte modI = 0xff;
        private byte modP1 = 0xff;
        private byte modP2 = 0xff;
        private byte modO = 0xff;
        private byte modF = 0xff;
        private byte modL = 0xff;
        private byte modX = 0xff;
        private byte mod1 = 0xff;

        private string received_base64 = "";
        public const int TRANS_BEFORE = 0;
        public const int TRANS_IN_PROGRESS = 2;
        public const int TRANS_END = 4;
        public int transfer_state;

        /// <summary>
        /// Reads through device_session on every access, so after BindDeviceSession all the getters
        /// and setters below act on the newly bound session's device.
        /// </summary>
        protected SC70DeviceContext DeviceCtx => device_session.Device;

        /// <summary>
        /// Open state is tracked only locally. DCLOpenDevice sets Opened after a native open
        /// returns 0, and both DCLCloseDevice overloads set Closed whatever the native close
        /// returned.
        /// </summary>
        protected bool IsDeviceOpened() => DeviceCtx.State == DeviceState.Opened;
        protected void SetDeviceState(DeviceState state)
        {
            DeviceCtx.State = state;
        }

        private CSM70 smart = null;
        private SC70DeviceSession device_session;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while the native library holds the
        /// function pointer that SetFinCallback and SBSStart make from it. A delegate that is only
        /// a temporary can be garbage-collected, and the stored pointer would then no longer lead
        /// to live code.
        /// </summary>
        private SC70.SmartComm70.S70CBPROC pfncbFin = null;

        /// <summary>
        /// Creates the native wrapper, a fresh device session and the completion delegate bound to
        /// CBJobFin. No device is opened here, so every module field still holds 0xff.
        /// </summary>
        public SmartComm70Service()
        {
            smart = new CSM70();
            device_session = new SC70DeviceSession();
            pfncbFin = new SC70.SmartComm70.S70CBPROC(CBJobFin);
        }

        /// <summary>
        /// Hands out the native wrapper itself. Calls made through it bypass the state kept by this
        /// service, such as the open state, print side and module IDs.
        /// </summary>
        public CSM70 GetHSmart()
        {
            return smart;
        }

        /// <summary>
        /// Returns the description DCLOpenDevice stored from the matched list entry. This is the
        /// default item's value when no entry matched.
        /// </summary>
        public String Getdevdesc()
        {
            return DeviceCtx.DeviceDescription;
        }

        /// <summary>
        /// Returns the pid DCLOpenDevice copied from the selected list entry, under the same rule
        /// as the description.
        /// </summary>
        public int GetPid()
        {
            return DeviceCtx.Pid;
        }

        /// <summary>
        /// PrintSide is whatever InitPrinter or SetPrinterSettings last stored. GetPreviewBitmaps
        /// reads it to decide which pages to fetch: 0, 1 and 2 are handled, and any other value is
        /// reported as unknown.
        /// </summary>
        public int GetPrintSide()
        {
            return DeviceCtx.PrintSide;
        }

        /// <summary>
        /// Holds the ConnectOption value DCLOpenDevice derived from the device info (USB, USBNET or
        /// NET), cast to uint.
        /// </summary>
        public uint GetConnType()
        {
            return DeviceCtx.ConnectionType;
        }

        /// <summary>
        /// Bind an existing SC70DeviceSession instance to this service (optional).
        /// </summary>
        public void BindDeviceSession(SC70DeviceSession session)
        {
            // Null is refused before assignment, so device_session is never null after this call.
            device_session = session ?? throw new ArgumentNullException(nameof(session));
        }

        public void ResetReceivedBase64()
        {
            received_base64 = "";
        }

        public void Reinitialize()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Bool form of ejection, aimed at mod1. Any non-zero native result becomes false and the
        /// code itself is dropped, unlike the JSON overload, which returns it.
        /// </summary>
        public bool CardEject()
        {
            if (smart.CardEject(mod1) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks the context Closed even when the native close reports an error, so IsDeviceOpened
        /// turns false either way. Only the returned bool tells whether the close succeeded.
        /// </summary>
        public bool DCLCloseDevice()
        {
            var ret = smart.DCLCloseDevice() == 0;
            SetDeviceState(DeviceState.Closed);
            return ret;
        }

        /// <summary>
        /// Queries modP1 and returns two kinds of value in one long: the status word when the call
        /// succeeds, otherwise the native error code widened from uint. Example: success with
        /// status 5 returns 5, and failure with code 0x80000004 returns 2147483652.
        /// </summary>
        public long GetStatus()
        {
            uint err = 0;
            long func_status = 0;

            err = smart.GetStatus(modP1, ref func_status);
            if (err == 0)
            {
                return func_status;
            }
            return err;
        }

        /// <summary>
        /// Fetches one page image into bitmap; page 0 is the front and 1 the back. A back-page
        /// request while PrintSide is 0 is answered without calling the library: bitmap becomes
        /// null, err stays 0 and the method returns true. On failure console_msg names the page, so
        /// page 5 with error 7 gives "smart.GetPreviewBitmap(UNKNOWN : 5) failed : 7".
        /// </summary>
        public bool GetPreviewBitmap(byte page, ref Bitmap bitmap, ref string console_msg)
        {
            uint err = 0;
            if (DeviceCtx.PrintSide == 0 && page == 1)
            {
                bitmap = null;
            }
            else
            {
                err = smart.GetPreviewBitmap(page, ref bitmap);
            }

            if (err != 0)
            {
                switch (page)
                {
                    case 0:
                        console_msg = "smart.GetPreviewBitmap(PAGE_FRONT) failed : " + err;
                        break;
                    case 1:
                        console_msg = "smart.GetPreviewBitmap(PAGE_BACK) failed : " + err;
                        break;
                    default:
                        console_msg = "smart.GetPreviewBitmap(UNKNOWN : " + page + ") failed : " + err;
                        break;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a two-slot array indexed by page (0 front, 1 back) and fills only the slots the
        /// stored PrintSide calls for. Slots that were not fetched, or whose fetch failed, stay
        /// null.
        /// </summary>
        public Bitmap[] GetPreviewBitmaps(ref string console_error)
        {
            Bitmap[] preview_bitmap = new Bitmap[2];
            Bitmap bitmap = null;

            if (DeviceCtx.PrintSide == 0)
            {
                // On success the error text is cleared. A failure leaves the message that
                // GetPreviewBitmap wrote and leaves the slots null.
                if (GetPreviewBitmap(0, ref bitmap, ref console_error))
                {
                    console_error = "";
                    preview_bitmap[0] = bitmap;
                    preview_bitmap[1] = null;
                }
            }
            else if (DeviceCtx.PrintSide == 1)
            {
                if (GetPreviewBitmap(1, ref bitmap, ref console_error))
                {
                    console_error = "";
                    preview_bitmap[0] = null;
                    preview_bitmap[1] = bitmap;
                }
            }
            else if (DeviceCtx.PrintSide == 2)
            {
                // For both sides, one bitmap variable carries each result and is copied into its
                // slot right after each call, so the second fetch does not disturb slot 0.
                // console_error ends up describing the second call only: a front failure followed
                // by a back success leaves it empty.
                if (GetPreviewBitmap(0, ref bitmap, ref console_error))
                {
                    console_error = "";
                    preview_bitmap[0] = bitmap;
                }
                if (GetPreviewBitmap(1, ref bitmap, ref console_error))
                {
                    console_error = "";
                    preview_bitmap[1] = bitmap;
                }
            }
            else
            {
                // Any side value other than 0, 1 or 2 returns the all-null array with this
                // message.
                console_error = "ShowPreview failed : SMART-70 print side unknown.";
            }

            return preview_bitmap;
        }

        /// <summary>
        /// Lists the devices found under connect_option (default 1, or the first argument read as
        /// an int) and returns the whole SM7PRINTERLIST in func_result, serialized with default
        /// JsonSerializerOptions. Every path in this method returns 0.
        /// </summary>
        public uint GetDeviceList(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            int func_args_length = func_args.Count();

            SM7PRINTERLIST list = new SM7PRINTERLIST();
            int connect_option = 1;
            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    // The explicit JsonNode-to-int conversion throws when the value is not a
                    // number that fits an int. That exception is not caught here and leaves the
                    // method; the same holds for each typed conversion of an argument below.
                    connect_option = (int)(func_args[0]);
                }

            }
            smart.GetDeviceList(ref list, connect_option);

            func_result = JsonSerializer.Serialize(list, new JsonSerializerOptions());

            return 0;
        }

        /// <summary>
        /// Reads the ribbon remaining on mod_id (default mod1, or the first argument as a byte). On
        /// success func_result holds it as a decimal string, such as "250". On error func_result is
        /// left untouched and console_msg says failed.
        /// </summary>
        public uint GetRibbonRemain(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            int remain = 0;
            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.GetRibbonRemain(mod_id, ref remain);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            func_result = remain.ToString();

            return err;
        }

        /// <summary>
        /// Status query for a chosen module, defaulting to mod1 rather than the modP1 used by the
        /// parameterless GetStatus. The 64-bit status is written as 16 zero-padded upper-case hex
        /// digits, so status 0x40000000 becomes "0000000040000000".
        /// </summary>
        public uint GetStatus(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            long status = 0;
            err = smart.GetStatus(mod_id, ref status);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            func_result = String.Format("{0:X16}", status);

            return err;
        }

        /// <summary>
        /// Returns the module ID list as two-digit hex bytes joined by dashes, so {0x11, 0x41,
        /// 0x62} gives "11-41-62". func_result is cleared first, but console_msg is appended to, so
        /// any earlier text stays in front. An empty list yields an empty string with err 0.
        /// </summary>
        public uint GetModules(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            byte[] result_data = new byte[0];

            err = smart.GetModules(ref result_data);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            func_result = "";
            for (int i = 0; i < result_data.Length; i++)
            {
                console_msg += string.Format("{0}{1:X2}", (i == 0 ? "" : "-"), result_data[i]);
                func_result += string.Format("{0}{1:X2}", (i == 0 ? "" : "-"), result_data[i]);
            }

            return err;
        }

        /// <summary>
        /// Reads a major/minor pair from mod_id using Control_value; both can be overridden by the
        /// first two arguments. func_result is written before the error check as two hex bytes
        /// separated by a space: Major 1 and Minor 10 give "01 0A". On failure it holds whatever
        /// the two ref values contain after the call.
        /// </summary>
        public uint GetVRInfo(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;
            int Control_value = 637556306;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    Control_value = (int)(func_args[1]);
                }
            }
            int Major = 0;
            int Minor = 0;
            err = smart.GetVRInfo(mod_id, Control_value, ref Major, ref Minor);
            func_result = String.Format("{0:X2} {1:X2}", Major, Minor);
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Opens a device in stages. It reads up to four optional arguments, closes any device this
        /// service marked open, resets the context and looks the target up by description in the
        /// list filtered by list_connect_option. It then records the target's description and pid,
        /// derives the connection type, opens the device with connect_option and sorts its modules
        /// into the mod* fields. Defaults are the built-in description below, open option 2, list
        /// option 1 and handling_err 0.
        /// </summary>
        public uint DCLOpenDevice(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            string device_desc = "SMART-70";
            int connect_option = 2;
            int list_connect_option = 1;
            int handling_err = 0;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    device_desc = (string)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    connect_option = (int)(func_args[1]);
                }
            }
            if (func_args_length > 2)
            {
                if (func_args[2] != null)
                {
                    list_connect_option = (int)(func_args[2]);
                }
            }
            if (func_args_length > 3)
            {
                if (func_args[3] != null)
                {
                    handling_err = (int)(func_args[3]);
                }
            }

            err = 0;
            // If this service marked a device Opened, that device is closed and marked Closed
            // before anything else. err from this close is replaced by later calls, so a failed
            // close does not stop the open.
            if (IsDeviceOpened())
            {
                err = smart.DCLCloseDevice();
                SetDeviceState(DeviceState.Closed);
            }

            // Reset runs before the lookup, so a failed lookup leaves the context holding only
            // what Reset and the two assignments below put there.
            DeviceCtx.Reset();


            SM7PRINTERITEM selected_device;

            // The third argument is passed as the connect option of the device list, so it filters
            // the listing.
            var is_found = GetTargetDevice(device_desc, list_connect_option, out selected_device, ref console_msg);
            // selected_device is the default SM7PRINTERITEM when no match was found, and its desc
            // and pid are stored anyway. With handling_err other than 1, the method goes on to ask
            // GetDeviceInfo and DCLOpenDevice about that description. console_msg then still holds
            // GetTargetDevice's failure text, and the module list is appended after it.
            DeviceCtx.DeviceDescription = selected_device.desc;
            DeviceCtx.Pid = selected_device.pid;


            // handling_err 1 turns a missing device into an immediate return of 0x80000004 with
            // its own message, before any native open is tried.
            if (handling_err == 1 && is_found == false)
            {
                console_msg = "failed : Can't Find Matching Device!";
                return 0x80000004;
            }

            SM7PRINTERINFO psinfo = new SM7PRINTERINFO();
            // psinfo is filled for the stored description. The return code of this query is not
            // used, so the branch below reads whatever psinfo holds afterwards.
            smart.GetDeviceInfo(ref psinfo, DeviceCtx.DeviceDescription);

            uint conn_type = 0xFFFF;
            string connstr = "";
            // A dev_type of 1 is split by the bridge flag into USBNET or USB, and every other
            // dev_type is classed as NET. connstr carries the same choice as text for the final
            // console message.
            if (psinfo.std.dev_type == 1)
            {
                if (psinfo.std.usb.is_bridge == true)
                {
                    conn_type = (uint)ConnectOption.USBNET;
                    connstr = "USBNET";
                }
                else
                {
                    conn_type = (uint)ConnectOption.USB;
                    connstr = "USB";
                }
            }
            else
            {
                conn_type = (uint)ConnectOption.NET;
                connstr = "NET";
            }

            DeviceCtx.ConnectionType = conn_type;

            // The open uses connect_option (second argument, default 2). This is separate from
            // list_connect_option, which is used only for the lookup.
            err = smart.DCLOpenDevice(DeviceCtx.DeviceDescription, connect_option);
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            // Opened is recorded only once the native open has returned 0. The module query that
            // follows can still fail and return, which leaves the device Opened but the mod*
            // fields unchanged from before.
            SetDeviceState(DeviceState.Opened);

            byte[] modules = new byte[0];

            err = smart.GetModules(ref modules);
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            for (int i = 0; i < modules.Length; i++)
            {
                console_msg += string.Format("{0}{1:X2}", (i == 0 ? "" : "-"), modules[i]);
            }
            // On success console_msg gains the module list and the connection name, for example
            // "11-41-62, USB". The text is appended, not replaced.
            console_msg += ", " + connstr;

            byte mod_Input = 0xff;
            byte mod_Printer1 = 0xff;
            byte mod_Printer2 = 0xff;
            byte mod_Fin = 0xff;
            byte mod_Lam = 0xff;
            byte mod_LTY = 0xff;
            byte mod_Decoder = 0xff;
            byte mod_rdr = 0xff;

            // Each ID is classed by its high nibble and stored whole. 0x1_ and 0x2_ both mean
            // input, and 0x4_ fills printer 1, then printer 2. 0x5_ goes to mod_LTY and 0x7_ to
            // mod_Lam. 0x6_ is the decoder only for exactly 0x62 and otherwise the fin module;
            // other nibbles are ignored. A later ID of a class replaces an earlier one, except
            // that the first 0x4_ stays in printer 1 and each later one overwrites printer 2.
            for (int i = 0; i < modules.Length; i++)
            {
                switch (modules[i] & 0xF0)
                {
                    case 0x10: mod_Input = modules[i]; break;
                    case 0x20: mod_Input = modules[i]; break;
                    case 0x40:
                        if (mod_Printer1 == 0xff)
                            mod_Printer1 = modules[i];
                        else
                            mod_Printer2 = modules[i];
                        break;
                    case 0x50: mod_LTY = modules[i]; break;
                    case 0x60:
                        if (modules[i] == 0x62)
                            mod_Decoder = modules[i];
                        else
                            mod_Fin = modules[i];
                        break;
                    case 0x70: mod_Lam = modules[i]; break;
                }
            }

            // The default card and chip target prefers the decoder. Example: modules {0x11, 0x41,
            // 0x42, 0x62} give modI 0x11, modP1 0x41, modP2 0x42, modX 0x62 and mod1 0x62. Without
            // 0x62, mod1 falls back to 0x41, and with no 0x4_ either it stays 0xff.
            if (mod_Decoder != 0xff)
                mod_rdr = mod_Decoder;
            else
                mod_rdr = mod_Printer1;

            // All eight fields are overwritten together, so IDs from a previously opened device do
            // not survive. A class missing from this device goes back to 0xff.
            modI = mod_Input;
            modP1 = mod_Printer1;
            modP2 = mod_Printer2;
            modO = mod_Lam;
            modF = mod_Fin;
            modL = mod_LTY;
            modX = mod_Decoder;
            mod1 = mod_rdr;

            return err;
        }

        /// <summary>
        /// Thin wrapper: a non-zero code returns with "failed", and success clears console_msg.
        /// SBSStart makes the same native request as its first step.
        /// </summary>
        public uint RequestPreemption(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            err = smart.RequestPreemption();

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            console_msg = "";

            return err;
        }

        /// <summary>
        /// Counterpart of RequestPreemption with the same message handling. SBSEnd calls the same
        /// native release as its last step.
        /// </summary>
        public uint ReleasePreemption(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            err = smart.ReleasePreemption();

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            console_msg = "";

            return err;
        }

        /// <summary>
        /// JSON form of closing. The context is marked Closed before the error check, so a failed
        /// close still reads as not opened.
        /// </summary>
        public uint DCLCloseDevice(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            err = smart.DCLCloseDevice();
            SetDeviceState(DeviceState.Closed);
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            console_msg = "";

            return err;
        }

        /// <summary>
        /// Sets manual mode on mod_id (default mod1) directly to the second argument (default
        /// false). It skips the status check that ManualModeOn and ManualModeOff make first.
        /// </summary>
        public uint ManualMode(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            byte mod_id = mod1;
            bool on = false;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    on = (bool)(func_args[1]);
                }
            }
            err = smart.ManualMode(mod_id, on);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Prepares the printer for a new document. It closes any open document, reads the current
        /// settings of mod_id (default modP1), overwrites orientation, print side, quality and, if
        /// asked, the flip values, and writes them back. The arguments, in order, are module,
        /// orientation (default 2), print side (default 0), print mode (default 0), a color profile
        /// string and rotate180.
        /// </summary>
        public uint InitPrinter(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = modP1;
            InitOptions option = new InitOptions
            {
                orientation = 2,
                printSide = 0,
                printMode = 0,
                rotate180 = false
            };
            string device_color_profile = "";

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    // The short conversion throws if the number does not fit in 16 bits.
                    option.orientation = (short)(func_args[1]);
                }
            }
            if (func_args_length > 2)
            {
                if (func_args[2] != null)
                {
                    option.printSide = (int)(func_args[2]);
                }
            }
            if (func_args_length > 3)
            {
                if (func_args[3] != null)
                {
                    option.printMode = (int)func_args[3];
                }
            }
            if (func_args_length > 4)
            {
                if (func_args[4] != null)
                {
                    device_color_profile = (string)func_args[4];
                }
            }
            if (func_args_length > 5)
            {
                if (func_args[5] != null)
                {
                    option.rotate180 = (bool)func_args[5];
                }
            }

            // A non-empty profile is not applied anywhere in this method. It only sets a warning
            // line, and later messages in this method replace it.
            if (device_color_profile.Equals("") != true)
            {
                console_msg = "warning : color profile option is for Linux only.\n";
            }

            // CloseDocument runs before the settings are read. If it fails, the method ends with a
            // Set Config message before any settings are touched.
            err = smart.CloseDocument();
            if (err != 0)
            {
                console_msg = "failed : Set Config failed";
                return err;
            }

            SC70.SmartComm70.SMART70_DEVMODE smart70_dm = new SC70.SmartComm70.SMART70_DEVMODE();

            // Read-modify-write: starting from the device's own settings keeps every field that
            // this method does not set.
            err = smart.GetPrinterSettings(mod_id, ref smart70_dm);
            if (err != 0)
            {
                console_msg = "failed : Get PrinterSettings failed";
                return err;
            }

            smart70_dm.devmode.dmOrientation = option.orientation;
            smart70_dm.oemdev.dwPrtSide = option.printSide;
            // A requested side of 2 is refused on this path: the message is set and side 0 is
            // written instead. The method still continues and returns SetPrinterSettings' result,
            // so it can return 0 with this message in console_msg.
            if (option.printSide == 2)
            {
                console_msg = "failed : Single Printer Can't Set PrintSide Both";
                smart70_dm.oemdev.dwPrtSide = 0;
            }
            smart70_dm.oemdev.dwPrtQuality = option.printMode;

            // rotate180 sets the front flip value to 3. The back flip is also set to 3 when
            // printSide was requested as 2, even though the step above has already written side 0.
            if (option.rotate180 == true)
            {
                smart70_dm.oemdev.dwPrtFlipFront = 3;
                if (option.printSide == 2)
                {
                    smart70_dm.oemdev.dwPrtFlipBack = 3;
                }
            }

            // The write sends the whole structure, including every field read from the device that
            // was left unchanged.
            err = smart.SetPrinterSettings(mod_id, smart70_dm);
            // PrintSide and Dpi are copied from smart70_dm, the values just sent, before err is
            // checked. Dpi takes the devmode print-quality field as read from the device, because
            // this method does not change it.
            DeviceCtx.PrintSide = smart70_dm.oemdev.dwPrtSide;
            DeviceCtx.Dpi = smart70_dm.devmode.dmPrintQuality;

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Runs the library's Print on whatever has been set up so far. No arguments are read.
        /// </summary>
        public uint PrintInitialized(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            err = smart.Print();

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Turns manual mode on for mod_id only when the status word is not exactly 0x40000000;
        /// when it already equals that value, nothing is sent. If the status query fails, its code
        /// is returned as is, with console_msg unchanged and no mode change tried.
        /// </summary>
        public uint ManualModeOn(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            long func_status = 0;

            err = smart.GetStatus(mod_id, ref func_status);
            if (err == 0)
            {
                if (func_status != 0x40000000)
                {
                    err = smart.ManualMode(mod_id, true);
                    if (err != 0)
                    {
                        console_msg = "failed";
                        return err;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mirror of ManualModeOn: manual mode is switched off only when the status equals
        /// 0x40000000 exactly. Any other status, such as 0x40000001, is left alone and the method
        /// returns 0.
        /// </summary>
        public uint ManualModeOff(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            long func_status = 0;

            err = smart.GetStatus(mod_id, ref func_status);
            if (err == 0)
            {
                if (func_status == 0x40000000)
                {
                    err = smart.ManualMode(mod_id, false);
                    if (err != 0)
                    {
                        console_msg = "failed";
                        return err;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Completion callback handed to the native library as a function pointer. It copies the
        /// native S70CBParam at pcbres_ptr into a managed struct and returns 0 to its native
        /// caller. Being static, it reads and changes no instance state.
        /// </summary>
        public static uint CBJobFin(IntPtr pcbres_ptr)
        {
            SC70.SmartComm70.S70CBParam pcbres = Marshal.PtrToStructure<SC70.SmartComm70.S70CBParam>(pcbres_ptr);

            return 0;
        }

        public uint SetFinCallback(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            // Registers CBJobFin through the pfncbFin field. The pointer stays usable only while
            // this service instance, which holds the delegate, is alive.
            err = smart.SetFinCallback(Marshal.GetFunctionPointerForDelegate(pfncbFin));
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Polls GetJobInfo once a second with jobid 0 until the reported remain count reaches 0 or
        /// a call fails. There is no timeout: while calls succeed and remain stays above 0, the
        /// thread keeps sleeping. The first check comes only after one sleep, so even an idle
        /// device costs at least a second.
        /// </summary>
        public uint WaitJobFinished(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            while (err == 0)
            {
                Thread.Sleep(1000);

                SC70.SmartComm70.JOBINFO info = new SC70.SmartComm70.JOBINFO();
                info.jobid = 0;
                err = smart.GetJobInfo(ref info);
                if (err == 0)
                {
                    if (info.remain == 0)
                        break;
                }
            }
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Begins a step-by-step session in a fixed order. It takes preemption, puts mod_id
        /// (default mod1) into manual mode unless the status is already 0x40000000, then registers
        /// the completion callback. A failure at any step returns its code without undoing earlier
        /// steps, so preemption taken at the start stays held.
        /// </summary>
        public uint SBSStart(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            err = smart.RequestPreemption();
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            err = 0;
            long func_status = 0;
            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            // The status call's return code is discarded. When the call fails, func_status stays
            // 0, which differs from 0x40000000, so manual mode is switched on.
            smart.GetStatus(mod_id, ref func_status);

            if (func_status != 0x40000000)
            {
                err = smart.ManualMode(mod_id, true);
            }

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            // Registered last, after preemption and manual mode are in place, using the same
            // delegate field as SetFinCallback.
            err = smart.SetFinCallback(Marshal.GetFunctionPointerForDelegate(pfncbFin));
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Ends a step-by-step session in the reverse order of SBSStart. It waits until no job
        /// remains, switches manual mode off if the status is 0x40000000, then releases preemption.
        /// The wait polls once a second with no timeout, as in WaitJobFinished. An earlier failure
        /// returns before ReleasePreemption, so preemption stays in place.
        /// </summary>
        public uint SBSEnd(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            while (err == 0)
            {
                Thread.Sleep(1000);

                SC70.SmartComm70.JOBINFO info = new SC70.SmartComm70.JOBINFO();
                info.jobid = 0;
                err = smart.GetJobInfo(ref info);
                if (err == 0)
                {
                    if (info.remain == 0)
                        break;
                }
            }
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            long func_status = 0;
            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            // As in SBSStart, the status call's code is discarded. A failed query leaves
            // func_status at 0, so manual mode is not touched.
            smart.GetStatus(mod_id, ref func_status);

            if (func_status == 0x40000000)
            {
                err = smart.ManualMode(mod_id, false);
            }

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            err = smart.ReleasePreemption();
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Applies a settings object supplied by the caller. The first argument must be a JSON
        /// object shaped like {"devmode": {...}, "oemdev": {...}, "reserved": "..."}, and the
        /// second is an optional module ID (default modP1). The device's current settings are read
        /// first, only the keys present in the object are overwritten, and the whole structure is
        /// written back.
        /// </summary>
        public uint SetPrinterSettings(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            int func_args_length = func_args.Count();
            if (func_args_length < 1)
            {
                // Execution continues after this message with an empty object, which writes the
                // current settings back unchanged. If that succeeds, the method returns 0 with
                // this text still in console_msg.
                console_msg = "failed: devmode is required.";
            }

            uint err = 0;
            JsonObject devmode = new JsonObject();
            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    // The cast throws InvalidCastException when the first argument is an array or
                    // a plain value rather than an object.
                    devmode = (JsonObject)(func_args[0]);
                }
            }

            byte mod_id = modP1;
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    mod_id = (byte)(func_args[1]);
                }
            }

            SC70.SmartComm70.SMART70_DEVMODE smart70_dm = new SC70.SmartComm70.SMART70_DEVMODE();

            err = smart.GetPrinterSettings(mod_id, ref smart70_dm);
            if (err != 0)
            {
                console_msg = "failed: get failed";
                return err;
            }

            // SetDevmode70 signals bad input, such as wrong JSON types or out-of-range numbers, by
            // throwing. Such input leaves this method as an exception, and nothing is written to
            // the device.
            if (!SetDevmode70(devmode, ref smart70_dm))
                return 1;

            err = smart.SetPrinterSettings(mod_id, smart70_dm);

            if (err != 0)
            {
                console_msg = "failed: set failed";
                return err;
            }

            // Only dwPrtSide is copied back into the context here. Dpi keeps the value InitPrinter
            // stored, even if this call changed dmPrintQuality.
            DeviceCtx.PrintSide = smart70_dm.oemdev.dwPrtSide;

            System.Console.WriteLine("printside: " + DeviceCtx.PrintSide);

            return err;
        }

        /// <summary>
        /// Polls IsReadyInsertJob every 200 ms until it reports 0 in func_result or returns an
        /// error. No arguments are read and there is no timeout.
        /// </summary>
        public uint IsReadyInsertJob(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;

            uint func_result = 0;

            while (err == 0)
            {
                Thread.Sleep(200);

                err = smart.IsReadyInsertJob(ref func_result);
                // func_result is tested before err, so a failing call that leaves func_result at 0
                // ends the loop, and the error is then returned below.
                if (func_result == 0)
                {
                    break;
                }
            }
            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Takes a card into mod_id (default mod1). eject_position defaults to 1 and timeout to 0;
        /// both are passed to the library unchanged.
        /// </summary>
        public uint CardIn(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;
            int eject_position = 1;
            int timeout = 0;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    eject_position = (int)(func_args[1]);
                }
            }
            if (func_args_length > 2)
            {
                if (func_args[2] != null)
                {
                    timeout = (int)(func_args[2]);
                }
            }

            err = smart.CardIn(mod_id, eject_position, timeout);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Moves a card between two modules. The source defaults to the input module modI, the
        /// destination to mod1, both positions to 0 and the timeout to 0.
        /// </summary>
        public uint CardMove(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte from_mod_id = modI;
            byte to_mod_id = mod1;
            byte from_position = 0;
            byte to_position = 0;
            int timeout = 0;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    from_mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    to_mod_id = (byte)(func_args[1]);
                }
            }
            if (func_args_length > 2)
            {
                if (func_args[2] != null)
                {
                    from_position = (byte)(func_args[2]);
                }
            }
            if (func_args_length > 3)
            {
                if (func_args[3] != null)
                {
                    to_position = (byte)(func_args[3]);
                }
            }
            if (func_args_length > 4)
            {
                if (func_args[4] != null)
                {
                    timeout = (int)(func_args[4]);
                }
            }

            // Arguments are read in the order from-module, to-module, from-position, to-position,
            // timeout. The native call takes from-module, from-position, to-module, to-position.
            err = smart.CardMove(from_mod_id, from_position, to_mod_id, to_position, timeout);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// JSON form of ejection. Unlike the bool overload, it targets any module given as the
        /// first argument and passes the native error code back.
        /// </summary>
        public uint CardEject(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.CardEject(mod_id);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Draws a text box on a page panel. All 14 argument slots must be present, but any may be
        /// JSON null, in which case the default on its line is used. An array shorter than 14 is
        /// rejected with SM_F_INVALIDPARAM before any native call. Before drawing, the ribbon type
        /// on modP1 is checked, and panel 1 is refused for ribbon types 3 to 6.
        /// </summary>
        public uint DrawText(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            if (func_args_length < 14)
            {
                console_msg = "failed : page, panel, x, y, cx, cy, align, r, g, b, fontface, fontstyle, fontsize, textdata are required";
                return ErrorCode.SM_F_INVALIDPARAM;
            }

            // ?? applies only to JSON null. A value that is present but of the wrong type still
            // makes the explicit conversion throw.
            byte page = (byte)(func_args[0] ?? (byte)0);
            byte panel = (byte)(func_args[1] ?? (byte)1);
            int x = (int)(func_args[2] ?? 100);
            int y = (int)(func_args[3] ?? 200);
            int cx = (int)(func_args[4] ?? 300);
            int cy = (int)(func_args[5] ?? 400);
            int align = (int)(func_args[6] ?? 1);
            int r = (int)(func_args[7] ?? 0);
            int g = (int)(func_args[8] ?? 0);
            int b = (int)(func_args[9] ?? 0);
            string fontface = (string)(func_args[10] ?? "Arial");
            byte fontstyle = (byte)(func_args[11] ?? (byte)1);
            int fontsize = (int)(func_args[12] ?? 18);
            string textdata = (string)(func_args[13] ?? "Default Text");

            int ribbon_type = 0;

            // The ribbon query's error code is overwritten by the draw call below. If the query
            // fails, ribbon_type stays 0 and the panel check passes.
            err = smart.GetRibbonType(modP1, ref ribbon_type);

            // Panel 1 with ribbon type 3, 4, 5 or 6 returns 0x80000004 without drawing. Any other
            // panel, or any other ribbon type, goes ahead.
            if (Array.Exists(new int[] { 3, 4, 5, 6 }, type => type == ribbon_type) == true && panel == 1)
            {
                console_msg = "failed : ribbon type mismatch";
                return 0x80000004;
            }

            SC70.SmartComm70.DT2INFO DT2 = new SC70.SmartComm70.DT2INFO();
            DT2.x = x;
            DT2.y = y;
            DT2.cx = cx;
            DT2.cy = cy;
            // Rotation, font width and option are fixed at 0 and cannot be set by the caller.
            DT2.rotate = 0;
            DT2.align = align;
            // Color packs red into the low byte, green into the next byte and blue above that: r
            // 255, g 128, b 0 gives 0x0080FF (33023). Values above 255 spill into the next
            // channel's bits; r 256, for example, sets the low green bit.
            DT2.color = r | (g << 8) | (b << 16);
            DT2.szFaceName = fontface;
            DT2.style = fontstyle;
            DT2.fontHeight = fontsize;
            DT2.fontWidth = 0;
            DT2.option = 0;

            err = smart.DrawText2(page, panel, DT2, textdata);

            if (err != 0)
            {
                console_msg = "failed : " + x + ", " + y + ", " + cx + ", " + cy + ", " + align + ", " + r + ", " + g + ", " + b + ", " + fontface + ", " + fontstyle + ", " + fontsize + ", " + textdata;
                return err;
            }
            // On success console_msg echoes every argument, including page and panel. The failure
            // text above leaves those two out.
            console_msg = "" + page + ", " + panel + ", " + x + ", " + y + ", " + cx + ", " + cy + ", " + align + ", " + r + ", " + g + ", " + b + ", " + fontface + ", " + fontstyle + ", " + fontsize + ", " + textdata;

            return err;
        }

        /// <summary>
        /// Places an image on a page panel, taken from a file path or from base64 data. Seven
        /// argument slots are required, and nulls take the defaults shown. Base64 input, bare or as
        /// a data URI, is decoded and saved again as a BMP at a fixed temp-folder path, and the
        /// library then gets that path. Existing files and absolute URIs are passed through
        /// unchanged, and the same ribbon check as DrawText applies before drawing.
        /// </summary>
        public uint DrawImage(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            // Every base64 call writes this same file, so a later call replaces the image an
            // earlier one left there.
            string path = Path.Combine(Path.GetTempPath(), "tmp.bmp");

            if (func_args_length < 7)
            {
                console_msg = "failed : page, panel, x, y, cx, cy, image-data are required";
                return ErrorCode.SM_F_INVALIDPARAM;
            }

            byte page = (byte)(func_args[0] ?? (byte)0);
            byte panel = (byte)(func_args[1] ?? (byte)1);
            int x = (int)(func_args[2] ?? 100);
            int y = (int)(func_args[3] ?? 200);
            int cx = (int)(func_args[4] ?? 300);
            int cy = (int)(func_args[5] ?? 400);
            var image_path = (string)(func_args[6] ?? "data:image/bmp;base64,Qk1KAAAAAAAAAD4AAAAoAAAAAwAAAAMAAAABAAEAAAAAAAwAAADEDgAAxA4AAAAAAAAAAAAAAAAAAP///wCgAAAAAAAAAKAAAAA=");
            string base64Head = ";base64,";

            // A value holding ";base64," is decoded; otherwise an existing file or an absolute URI
            // is passed through as a path, and anything else is treated as base64 image data.
            if (!IsFilePath(image_path))
            {
                // image_path is base64 image data
                string base64;
                // Everything up to and including the first ";base64," is dropped, so
                // "data:image/png;base64,AAAA" becomes "AAAA". Without that marker, the whole
                // string is tried as base64.
                if (image_path.Contains(base64Head))
                {
                    base64 = image_path.Substring(image_path.IndexOf(base64Head) + base64Head.Length);
                }
                else
                {
                    base64 = image_path;
                }

                try
                {
                    // Image.FromStream accepts any format GDI+ can read, so PNG or JPEG data is
                    // converted to BMP here. The stream and image are disposed before the path is
                    // handed on.
                    using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
                    using (var image = System.Drawing.Image.FromStream(stream))
                    {
                        image.Save(path, ImageFormat.Bmp);
                    }
                    // From here on, image_path names the temp file rather than the caller's data.
                    image_path = path;
                }
                catch (System.Exception)
                {
                    // Any exception while decoding, loading or saving lands here and returns
                    // SM_F_INVALIDPARAM. This includes a relative path to a missing file, which
                    // IsFilePath sent down the base64 branch.
                    console_msg = "failed : bad image";
                    return ErrorCode.SM_F_INVALIDPARAM;
                }
            }

            int ribbon_type = 0;

            // Same ribbon check as DrawText. It runs after any temp file has already been written.
            err = smart.GetRibbonType(modP1, ref ribbon_type);

            if (Array.Exists(new int[] { 3, 4, 5, 6 }, type => type == ribbon_type) == true && panel == 1)
            {
                console_msg = "failed : ribbon type mismatch";
                return 0x80000004;
            }

            err = smart.DrawImage(page, panel, x, y, cx, cy, image_path);

            if (err != 0)
            {
                console_msg = "failed : " + page + ", " + panel + ", " + x + ", " + y + ", " + cx + ", " + cy;
                return err;
            }
            console_msg = "" + page + ", " + panel + ", " + x + ", " + y + ", " + cx + ", " + cy;

            return err;
        }

        /// <summary>
        /// Prints only when the context's ShouldPrint flag is set. Otherwise no native call is
        /// made, err stays 0 and console_msg becomes "0". mode defaults to 1, and the library's
        /// output value is reported in console_msg as a decimal string.
        /// </summary>
        public uint PrintJob(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            int func_result = 0;
            if (DeviceCtx.ShouldPrint)
            {
                int mode = 1;

                if (func_args_length > 0)
                {
                    if (func_args[0] != null)
                    {
                        mode = (int)(func_args[0]);
                    }
                }

                err = smart.PrintJob(mode, ref func_result);
            }

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            console_msg = "" + func_result;

            return err;
        }

        /// <summary>
        /// Writes one block to a contactless card at mod_id (default modP1) and reads it back. The
        /// first argument is a JSON array of byte values to write, the second a card-type string
        /// that chooses between the two encoding routines, and the third the module. Each array
        /// value must fit in a byte, or the conversion throws while the array is built.
        /// </summary>
        public uint RFCardTest(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            JsonArray test_write = new JsonArray();
            string card_type = "DE-ABCM";
            byte mod_id = modP1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    test_write = (JsonArray)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    card_type = (string)(func_args[1]);
                }
            }
            if (func_args_length > 2)
            {
                if (func_args[2] != null)
                {
                    mod_id = (byte)(func_args[2]);
                }
            }
            byte[] compare_buf = test_write.GetValues<byte>().ToArray();

            // Card types containing either tested substring, including the default, use the
            // routine whose commands start with 0xFD; any other type uses the routine whose
            // commands start with 0xFF. The match is a case-sensitive substring search.
            if (card_type.Contains("DE-ABCM") || card_type.Contains("DUALi"))
            {
                err = Mifare_DUALi(mod_id, compare_buf, 16, ref console_msg);
            }
            else
            {
                // The length 16 passed to both routines matches the 16 data bytes their write
                // commands reserve.
                err = Mifare_General(mod_id, compare_buf, 16, ref console_msg);
            }

            if (err != 0)
            {
                console_msg += "failed : can't disconnect from RF card\n";
                return err;
            }
            return err;
        }

        /// <summary>
        /// Moves the card inside mod_id to the position given by gate (default 3), which is passed
        /// to the library as is. CardMoveRF and RFValidation make the same call with 3 fixed.
        /// </summary>
        public uint CardMovePosition(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;
            int gate = 3;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    gate = (int)(func_args[1]);
                }
            }

            err = smart.CardMovePosition(mod_id, gate);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Shortcut for CardMovePosition with gate 3 on mod_id (default mod1).
        /// </summary>
        public uint CardMoveRF(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.CardMovePosition(mod_id, 3);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Powers on the contactless field of mod_id and returns the answer bytes as hex. On error
        /// both outputs become "Non RF" and the code is returned.
        /// </summary>
        public uint RFPowerOn(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            byte[] func_result_arr = new byte[64];
            // The buffer length goes in as 64 and comes back as the count the library filled, and
            // that count bounds the loop. Example: a 3-byte answer 3B 8F 80 gives "3B 8F 80 ",
            // with a trailing space.
            int func_result_length = func_result_arr.Length;

            err = smart.RFPowerOn(mod_id, func_result_arr, ref func_result_length);

            if (err != 0)
            {
                console_msg = "Non RF";
                func_result = "Non RF";
                return err;
            }

            string atr = "";
            for (int i = 0; i < func_result_length; i++)
            {
                atr += string.Format("{0:X02} ", func_result_arr[i]);
            }

            func_result = atr;
            console_msg = atr;

            return err;
        }

        /// <summary>
        /// Turns off the contactless field of mod_id (default mod1). Success clears console_msg.
        /// </summary>
        public uint RFPowerOff(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.RFPowerOff(mod_id);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            console_msg = "";

            return err;
        }

        /// <summary>
        /// Contact-chip counterpart of RFPowerOn, with the same 64-byte buffer and length handling.
        /// A failure, however, reports "failed" and leaves func_result unchanged.
        /// </summary>
        public uint ICPowerOn(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            byte[] func_result_arr = new byte[64];
            int func_result_length = func_result_arr.Length;

            err = smart.ICPowerOn(mod_id, func_result_arr, ref func_result_length);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            string atr = "";
            for (int i = 0; i < func_result_length; i++)
            {
                atr += string.Format("{0:X02} ", func_result_arr[i]);
            }

            func_result = atr;
            console_msg = atr;

            return err;
        }

        /// <summary>
        /// Turns off the contact chip of mod_id (default mod1). Success clears console_msg.
        /// </summary>
        public uint ICPowerOff(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.ICPowerOff(mod_id);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }
            console_msg = "";

            return err;
        }

        /// <summary>
        /// Fetches the stored chip answer for a channel rather than a module. The first argument is
        /// read as a byte and widened to int; the default is 0.
        /// </summary>
        public uint ICGetATR(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            int channel = 0;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    channel = (byte)func_args[0];
                }
            }

            byte[] atr = new byte[1];

            // The library returns the array through ref, replacing the 1-byte placeholder.
            err = smart.ICGetATR(channel, ref atr);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            string result = "";
            // The last two bytes are left out of the hex text, so a 6-byte array yields four hex
            // pairs. An array shorter than two bytes gives an empty string.
            for (int i = 0; i < atr.Length - 2; i++)
            {
                result = result + string.Format("{0:X02} ", atr[i]);
            }
            // The Receive line is appended, so console_msg keeps any earlier text.
            console_msg = console_msg + string.Format("        Receive : {0}\n", result);


            func_result = result;

            return err;
        }

        /// <summary>
        /// Sends the card from mod_id (default mod1) to the module in modF. modF is 0xff if
        /// DCLOpenDevice found no 0x6_ module other than 0x62.
        /// </summary>
        public uint CardEjectBin(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }

            err = smart.CardEjectBin(mod_id, modF);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Checks that the card's contactless capability matches what the caller expects.
        /// flag_check 0 expects no contactless answer and 1 expects one. The card is moved to
        /// position 3 and the field powered on. A mismatch sends the card to the bin module modF
        /// and returns 0x80000004 with func_result "false"; the bin move's own result is not
        /// reported.
        /// </summary>
        public uint RFValidation(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            uint flag_check = 0;
            byte mod_id = mod1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    flag_check = (uint)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    mod_id = (byte)(func_args[1]);
                }
            }

            byte[] func_sub_result = new byte[64];
            uint expect_no_rf = 0;
            uint expect_rf = 1;

            err = smart.CardMovePosition(mod_id, 3);    // RF
            if (err != 0)
            {
                console_msg = "failed : can't move card to right position";
                return err;
            }

            int func_sub_result_length = func_sub_result.Length;
            err = smart.RFPowerOn(mod_id, func_sub_result, ref func_sub_result_length);

            // Example: flag_check 1 with RFPowerOn failing is a mismatch, while flag_check 1 with
            // RFPowerOn returning 0 passes and returns 0. With any other flag_check value neither
            // case applies, so func_result becomes "true" and the power-on code is returned. The
            // field is left powered after a match.
            if ((err == 0 && flag_check == expect_no_rf) || (err != 0 && flag_check == expect_rf))
            {
                console_msg = "failed : card type mismatch";
                func_result = "false";
                console_msg = console_msg + "\n    card should ejected to bin";
                err = smart.CardEjectBin(mod_id, modF);
                return 0x80000004;
            }

            func_result = "true";
            console_msg = "card type match success";

            return err;
        }

        /// <summary>
        /// Passes isheld (default 1) to the library's spool print unchanged.
        /// </summary>
        public uint SpoolPrint(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            int isheld = 1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    isheld = (int)(func_args[0]);
                }
            }

            err = smart.SpoolPrint(isheld);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Passes should_print (default 1) to the library's spool check unchanged.
        /// </summary>
        public uint CheckSpoolPrint(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            int should_print = 1;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    should_print = (int)(func_args[0]);
                }
            }

            err = smart.CheckSpoolPrint(should_print);

            if (err != 0)
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Waits until the spool is ready for module, which defaults to the low nibble of modI:
        /// modI 0x11 gives 1, and an unset 0xff gives 15.
        /// </summary>
        public uint IsReadySpoolPrint(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();

            int module = modI & 0x0F;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    module = (int)(func_args[0]);
                }
            }


            // Each round sleeps one second and then asks. 0 ends the wait, SM_FAIL ends it with an
            // error, and any other code counts as not ready yet, so the loop has no timeout.
            do
            {
                Thread.Sleep(1000);
                err = smart.IsReadySpoolPrint(module);
                if (err == Return.SM_FAIL)
                {
                    console_msg = "failed";
                    return err;
                }
            } while (err != 0);

            return err;
        }

        /// <summary>
        /// Uses the same polling as IsReadySpoolPrint to wait for eject readiness of module
        /// (default mod1) toward module_out (default 0xFF), with 0 as the third native argument.
        /// Fewer than two arguments sets a message, but polling still runs with the defaults.
        /// </summary>
        public uint IsReadyToEject(System.Text.Json.Nodes.JsonArray func_args, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            if (func_args_length < 2)
            {
                console_msg = "failed: mod and modout are required.";
            }

            byte module = mod1;
            byte module_out = 0xFF;

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    module = (byte)(func_args[0]);
                }
            }

            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    module_out = (byte)(func_args[1]);
                }
            }

            do
            {
                Thread.Sleep(1000);
                err = smart.IsReadyToEject(module, module_out, 0);
                if (err == Return.SM_FAIL)
                {
                    console_msg = "failed";
                    return err;
                }
            } while (err != 0);

            return err;
        }

        /// <summary>
        /// Reports the locally tracked open state as "True" or "False", the bool.ToString forms. No
        /// device call is made and the method returns 0.
        /// </summary>
        public uint IsOpened(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            func_result = IsDeviceOpened().ToString();

            return 0;
        }

        /// <summary>
        /// Sends one APDU, given as a JSON array of bytes, to the contactless card on mod_id and
        /// returns the response as hex. On error console_msg is replaced by "failed", so the APDU
        /// line and error code written just before it do not reach the caller.
        /// </summary>
        public uint RFTransmit(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            byte mod_id = mod1;
            JsonArray tx_apdu = new JsonArray();

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    tx_apdu = (JsonArray)(func_args[1]);
                }
            }

            // GetValues<byte> converts each element, so a value outside 0 to 255, or a non-number,
            // throws while ToArray runs.
            byte[] card_apdu = tx_apdu.GetValues<byte>().ToArray();

            byte[] response = new byte[1];

            console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(card_apdu));
            err = smart.RFTransmit(mod_id, card_apdu, ref response);
            if (err == 0)
            {
                console_msg = console_msg + "OK\n";
            }
            else
            {
                console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
            }

            if (err == 0)
            {
                string result = "";
                // response starts as a 1-byte placeholder and is replaced by the library. The last
                // two bytes are left out of the output, so for a 6-byte response the loop prints
                // bytes 0 to 3.
                for (int i = 0; i < (response.Length - 2); i++)
                {
                    result = result + string.Format("{0:X02} ", response[i]);
                }
                console_msg = console_msg + string.Format("        Receive : {0}\n", result);
                func_result = result;
            }
            else
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Contact-chip counterpart of RFTransmit. The APDU length is passed explicitly, and the
        /// response length comes back in len, which alone bounds the hex output. Unlike RFTransmit,
        /// no bytes are dropped from the end.
        /// </summary>
        public uint ICTransmit(System.Text.Json.Nodes.JsonArray func_args, ref string func_result, ref string console_msg)
        {
            uint err = 0;
            int func_args_length = func_args.Count();
            byte mod_id = mod1;

            JsonArray tx_apdu = new JsonArray();

            if (func_args_length > 0)
            {
                if (func_args[0] != null)
                {
                    mod_id = (byte)(func_args[0]);
                }
            }
            if (func_args_length > 1)
            {
                if (func_args[1] != null)
                {
                    tx_apdu = (JsonArray)(func_args[1]);
                }
            }

            byte[] card_apdu = tx_apdu.GetValues<byte>().ToArray();

            byte[] response = new byte[1];

            int len = 0;

            console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(card_apdu));
            err = smart.ICTransmit(mod_id, card_apdu, card_apdu.Length, ref response, ref len);

            if (err == 0)
            {
                console_msg = console_msg + "OK\n";
            }
            else
            {
                console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
            }

            if (err == 0)
            {
                string result = "";
                for (int i = 0; i < len; i++)
                {
                    result = result + string.Format("{0:X02} ", response[i]);
                }
                console_msg = console_msg + string.Format("        Receive : {0}\n", result);
                func_result = result;
            }
            else
            {
                console_msg = "failed";
                return err;
            }

            return err;
        }

        /// <summary>
        /// Runs a contactless write and read-back test on module mod. It is a chain of steps
        /// labelled GetCSN, LoadKey, Auth, Write and Read, each sent with RFTransmit and logged in
        /// console_msg as an APDU line followed by OK or the failure code. A step runs only while
        /// err is 0 and check is true, so the first failure stops the chain. The return value is
        /// the last RFTransmit code, so a bad status pair stops the chain yet still returns 0.
        /// </summary>
        private uint Mifare_General(byte mod, byte[] btwrite, int nlen, ref string console_msg)
        {
            uint err = 0;
            bool check = true;

            try
            {
                if (err == 0)
                {
                    byte[] get_csn = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : GetCSN\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(get_csn));
                    err = smart.RFTransmit(mod, get_csn, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }

                    if (err == 0)
                    {
                        string csn = "";
                        for (int i = 0; i < (response.Length - 2); i++)
                        {
                            csn = csn + string.Format("{0:X02} ", response[i]);
                        }
                        // GetCSN logs the response without its last two bytes, each as hex with a
                        // trailing space, and does not set check.
                        console_msg = console_msg + string.Format("        CSN : {0}\n", csn);
                    }
                }

                if (err == 0)
                {
                    // The bytes sent in this step are fixed in the array; no argument changes
                    // them.
                    byte[] LoadKey = { 0xFF, 0x82, 0x20, 0x02, 0x06, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : LoadKey\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(LoadKey));
                    err = smart.RFTransmit(mod, LoadKey, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        // The step passes only when the last two response bytes are 0x90 and 0x00.
                        // Indexing from the end needs at least two bytes; a shorter response
                        // throws IndexOutOfRangeException, which the catch below records and
                        // rethrows.
                        check = (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0);
                    }
                }

                // & is the non-short-circuit operator, but with two plain bools the result is the
                // same as with &&.
                if (err == 0 & check)
                {
                    byte[] Authentication_Key = { 0xFF, 0x86, 0x00, 0x00, 0x05, 0x01, 0x00, 0x02, 0x60, 0x02 };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : Auth\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(Authentication_Key));
                    err = smart.RFTransmit(mod, Authentication_Key, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        check = (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0);
                    }
                }

                if (err == 0 & check)
                {
                    // The write command is a 5-byte header followed by 16 data bytes, 21 in all.
                    // btwrite is copied in after the header: fewer than 16 bytes leaves zeros at
                    // the end, and more than 16 makes CopyTo throw ArgumentException.
                    byte[] Write_Block = new byte[] { 0xFF, 0xD6, 0x00, 0x02, 0x10 };
                    int header_length = Write_Block.Length;
                    Array.Resize(ref Write_Block, Write_Block.Length + 16);
                    btwrite.CopyTo(Write_Block, header_length);
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : Write\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(Write_Block));
                    err = smart.RFTransmit(mod, Write_Block, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0);
                    }
                }

                if (err == 0 & check)
                {
                    byte[] read_block = { 0xFF, 0xB0, 0x00, 0x02, 0x10 };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : Read\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(read_block));
                    err = smart.RFTransmit(mod, read_block, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[response.Length - 2] == 0x90) && (response[response.Length - 1] == 0);
                        if (check)
                        {
                            // The response minus its two status bytes must match btwrite in length
                            // and content. With 16 bytes written, an 18-byte response is compared
                            // byte by byte. A difference only adds a note to console_msg and does
                            // not change err or the return value.
                            bool bSame = (btwrite.Length == response.Length - 2);
                            if (bSame)
                            {
                                for (int i = 0; i < btwrite.Length; i++)
                                {
                                    if (btwrite[i] != response[i])
                                    {
                                        bSame = false;
                                        break;
                                    }
                                }
                            }
                            if (!bSame)
                            {
                                console_msg = console_msg + "The data is different between write and read..\n";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, its message replaces all of console_msg, dropping the step log,
                // and the exception then goes on to the caller.
                console_msg = ex.Message;
                throw ex;
            }

            return err;
        }

        /// <summary>
        /// Same five-step write and read-back test as the routine above, but every command starts
        /// with 0xFD. Each step's success is judged by a leading 0x00 in the response rather than
        /// by trailing status bytes. This version also gates LoadKey on the GetCSN check and logs
        /// each response as a RECV line. The return value is again the last RFTransmit code only.
        /// </summary>
        private uint Mifare_DUALi(byte mod, byte[] btwrite, int nlen, ref string console_msg)
        {
            uint err = 0;
            bool check = true;

            try
            {
                if (err == 0)
                {
                    byte[] get_csn = { 0xFD, 0x00, 0x00, 0x00, 0x01, 0x17 };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : GetCSN\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(get_csn));
                    err = smart.RFTransmit(mod, get_csn, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }

                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[0] == 0x00);
                        if (check)
                        {
                            int nLen = 4;
                            int nIdx = 1;
                            // The serial length comes from response[9] (nIdx + 8), and the serial
                            // starts at response[10]. Type 1 or 0xFF gives 4 bytes, 2 gives 7, 3
                            // gives 10, and any other type keeps the default 4. For type 2, bytes
                            // response[10] to response[16] are printed. A response too short for
                            // these indices throws, and the catch rethrows.
                            byte thetype = response[nIdx + 8];
                            switch (thetype)
                            {
                                case 1: nLen = 4; break;
                                case 2: nLen = 7; break;
                                case 3: nLen = 10; break;
                                case 0xFF: nLen = 4; break;
                            }

                            string csn = "CSN : ";
                            for (int i = 0; i < nLen; i++)
                            {
                                csn = csn + string.Format("{0:X02}", response[nIdx + 9 + i]);
                            }

                            console_msg = console_msg + string.Format("        CSN : {0}\n", csn);

                        }
                    }
                }

                if (err == 0 & check)
                {
                    byte[] LoadKey = { 0xfD, 0x2F, 0x00, 0x00, 0x06, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : LoadKey\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(LoadKey));
                    err = smart.RFTransmit(mod, LoadKey, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[0] == 0x00);
                    }
                }

                if (err == 0 & check)
                {
                    // The write header here is 6 bytes, so the command is 22 bytes. The same copy
                    // rules apply: a short btwrite leaves trailing zeros, and a long one throws.
                    byte[] Write_Block = new byte[] { 0xFD, 0x37, 0x00, 0x00, 0x11, 0x02 };
                    int header_length = Write_Block.Length;
                    Array.Resize(ref Write_Block, Write_Block.Length + 16);
                    btwrite.CopyTo(Write_Block, header_length);
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : Write\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(Write_Block));
                    err = smart.RFTransmit(mod, Write_Block, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[0] == 0x00);
                    }
                }

                if (err == 0 & check)
                {
                    byte[] read_block = new byte[] { 0xFD, 0x35, 0x00, 0x00, 0x01, 0x02 };
                    byte[] response = new byte[1];
                    console_msg = console_msg + "> Contactless Encoding : Read\n";
                    console_msg = console_msg + string.Format("        APDU : {0} ... ", Bin2Str(read_block));
                    err = smart.RFTransmit(mod, read_block, ref response);
                    if (err == 0)
                    {
                        console_msg = console_msg + "OK\n";
                    }
                    else
                    {
                        console_msg = console_msg + string.Format("Failed 0x{0:X8}\n", err);
                    }
                    if (err == 0)
                    {
                        console_msg = console_msg + string.Format("        RECV : {0}\n", Bin2Str(response));
                        check = (response[0] == 0x00);
                        if (check)
                        {
                            // The read response has one leading status byte and, going by this
                            // length test, two bytes after the data. btwrite's length must equal
                            // the response length minus 3, and it is compared starting at
                            // response[1]. With 16 bytes written, a 19-byte response is compared
                            // at indices 1 to 16.
                            bool bSame = (btwrite.Length == response.Length - 3);
                            if (bSame)
                            {
                                for (int i = 0; i < btwrite.Length; i++)
                                {
                                    if (btwrite[i] != response[1 + i])
                                    {
                                        bSame = false;
                                        break;
                                    }
                                }
                            }
                            if (!bSame)
                            {
                                console_msg = console_msg + "The data is different between write and read..\n";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                console_msg = ex.Message;
                throw ex;
            }

            return err;
        }

        /// <summary>
        /// Trims the input and reports whether Convert.FromBase64String accepts it. Null, empty and
        /// whitespace-only input are false. A data URI prefix also makes it false, because the
        /// prefix is not base64.
        /// </summary>
        public bool IsBase64(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            input = input.Trim();

            try
            {
                Convert.FromBase64String(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool IsFilePath(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // A value holding ";base64," is image data. Any other absolute URI counts as a path
            // here even when no such file exists.
            if (input.Contains(";base64,"))
                return false;
            // An existing file counts as a path whether it is given relative to the current
            // directory or absolutely. A relative path to a missing file returns false, so
            // DrawImage then tries it as base64 and reports a bad image.
            return File.Exists(input) || Uri.IsWellFormedUriString(input, UriKind.Absolute);
        }

        /// <summary>
        /// Finds the first list entry, among devices listed with connect_option, whose desc equals
        /// target_devdesc exactly (ordinal, case-sensitive). selected_device is always assigned,
        /// and it is a default item when nothing matches.
        /// </summary>
        public bool GetTargetDevice(string target_devdesc, int connect_option, out SM7PRINTERITEM selected_device, ref string console_msg)
        {
            selected_device = new SM7PRINTERITEM();

            SM7PRINTERLIST list = new SM7PRINTERLIST();

            smart.GetDeviceList(ref list, connect_option);
            // An empty list, a null item array, or an item array shorter than n all fail with the
            // same no-device message. Only the first n entries are searched, even if item holds
            // more.
            if ((list.n <= 0) || (list.item == null) || (list.item.Length < list.n))
            {
                console_msg = "failed : no device found";
                return false;
            }

            int index = -1;
            for (int i = 0; i < list.n; i++)
            {
                if (list.item[i].desc.Equals(target_devdesc))
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                // A list that lacks the name fails with a message that includes the name that was
                // sought.
                console_msg = "failed : " + target_devdesc + " is not found";
                return false;
            }

            selected_device = list.item[index];

            return true;
        }

        /// <summary>
        /// Formats every byte of data. data must not be null, since its Length is read directly.
        /// </summary>
        private String Bin2Str(byte[] data)
        {
            return Bin2Str(data, data.Length);
        }

        /// <summary>
        /// Each byte becomes two upper-case hex digits and a space, so {0x90, 0x00} gives "90 00 ".
        /// A len larger than data.Length throws IndexOutOfRangeException.
        /// </summary>
        private String Bin2Str(byte[] data, int len)
        {
            string str_data = "";
            for (int i = 0; i < len; i++)
            {
                str_data = str_data + string.Format("{0:X02} ", data[i]);
            }

            return str_data;
        }

        /// <summary>
        /// Copies values by name from a JSON object into the settings structure. The top-level keys
        /// devmode and oemdev are objects whose recognised keys overwrite the same-named fields. A
        /// top-level reserved string fills dm.reserved through Lib.ConvertStringToByteArray with
        /// length 564. Unrecognised keys at either level are skipped, so a misspelled name changes
        /// nothing, and fields not named keep the values read from the device. In the code shown,
        /// every return from this method returns true.
        /// </summary>
        private bool SetDevmode70(System.Text.Json.Nodes.JsonObject json, ref SC70.SmartComm70.SMART70_DEVMODE dm)
        {
            foreach (var prop in json)
            {
                if (prop.Key == "devmode")
                {
                    // AsObject throws when devmode is not a JSON object. A JSON null sub-value
                    // leaves sub_prop.Value null, so reading it fails. Either case aborts the
                    // update, although fields already copied into dm stay changed.
                    foreach (var sub_prop in prop.Value.AsObject())
                    {
                        switch (sub_prop.Key)
                        {
                            case "dmDeviceName":
                                // String fields must be JSON strings; a number here makes
                                // GetValue<string> throw.
                                dm.devmode.dmDeviceName = sub_prop.Value.GetValue<string>();
                                break;
                            case "dmSpecVersion":
                                // GetValue<Int16> throws when the JSON number does not fit in 16
                                // bits or has a fraction, for example 40000 or 1.5.
                                dm.devmode.dmSpecVersion = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmDriverVersion":
                                dm.devmode.dmDriverVersion = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmSize":
                                dm.devmode.dmSize = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmDriverExtra":
                                dm.devmode.dmDriverExtra = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmFields":
                                dm.devmode.dmFields = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmOrientation":
                                dm.devmode.dmOrientation = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmPaperSize":
                                dm.devmode.dmPaperSize = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmPaperLength":
                                dm.devmode.dmPaperLength = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmPaperWidth":
                                dm.devmode.dmPaperWidth = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmScale":
                                dm.devmode.dmScale = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmCopies":
                                dm.devmode.dmCopies = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmDefaultSource":
                                dm.devmode.dmDefaultSource = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmPrintQuality":
                                dm.devmode.dmPrintQuality = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmColor":
                                dm.devmode.dmColor = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmDuplex":
                                dm.devmode.dmDuplex = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmYResolution":
                                dm.devmode.dmYResolution = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmTTOption":
                                dm.devmode.dmTTOption = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmCollate":
                                dm.devmode.dmCollate = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmFormName":
                                dm.devmode.dmFormName = sub_prop.Value.GetValue<string>();
                                break;
                            case "dmLogPixels":
                                dm.devmode.dmLogPixels = sub_prop.Value.GetValue<Int16>();
                                break;
                            case "dmBitsPerPel":
                                dm.devmode.dmBitsPerPel = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmPelsWidth":
                                dm.devmode.dmPelsWidth = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmPelsHeight":
                                dm.devmode.dmPelsHeight = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmDisplayFlags":
                                dm.devmode.dmDisplayFlags = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmDisplayFrequency":
                                dm.devmode.dmDisplayFrequency = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmICMMethod":
                                dm.devmode.dmICMMethod = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmICMIntent":
                                dm.devmode.dmICMIntent = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmMediaType":
                                dm.devmode.dmMediaType = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmDitherType":
                                dm.devmode.dmDitherType = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmReserved1":
                                dm.devmode.dmReserved1 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmReserved2":
                                dm.devmode.dmReserved2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmPanningWidth":
                                dm.devmode.dmPanningWidth = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dmPanningHeight":
                                dm.devmode.dmPanningHeight = sub_prop.Value.GetValue<Int32>();
                                break;
                        }
                    }
                    // continue moves on to the next top-level key. The remaining tests would not
                    // match anyway, because each tests a different key.
                    continue;
                }
                if (prop.Key == "oemdev")
                {
                    foreach (var sub_prop in prop.Value.AsObject())
                    {
                        switch (sub_prop.Key)
                        {
                            // oemdev keys map one to one onto the same-named fields. All are read
                            // as 32-bit integers except the str* names, which are strings, and
                            // reserved.
                            case "dwASMain":
                                dm.oemdev.dwASMain = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASYellow":
                                dm.oemdev.dwASYellow = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASMagenta":
                                dm.oemdev.dwASMagenta = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASCyan":
                                dm.oemdev.dwASCyan = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBlack":
                                dm.oemdev.dwASBlack = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASOverlay":
                                dm.oemdev.dwASOverlay = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBPText":
                                dm.oemdev.dwASBPText = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBPDot":
                                dm.oemdev.dwASBPDot = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBPThreshold":
                                dm.oemdev.dwASBPThreshold = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBPDitherDegree":
                                dm.oemdev.dwASBPDitherDegree = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASBPResin":
                                dm.oemdev.dwASBPResin = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASErase":
                                dm.oemdev.dwASErase = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitInRFUse":
                                dm.oemdev.dwASWaitInRFUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitInRFSide":
                                dm.oemdev.dwASWaitInRFSide = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitInRFPos":
                                dm.oemdev.dwASWaitInRFPos = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitInRFTime":
                                dm.oemdev.dwASWaitInRFTime = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExRFUse":
                                dm.oemdev.dwASWaitExRFUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExRFSide":
                                dm.oemdev.dwASWaitExRFSide = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExRFPos":
                                dm.oemdev.dwASWaitExRFPos = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExRFTime":
                                dm.oemdev.dwASWaitExRFTime = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExICUse":
                                dm.oemdev.dwASWaitExICUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExICSide":
                                dm.oemdev.dwASWaitExICSide = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExICPos":
                                dm.oemdev.dwASWaitExICPos = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASWaitExICTime":
                                dm.oemdev.dwASWaitExICTime = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwIOSupply":
                                dm.oemdev.dwIOSupply = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwIOTray":
                                dm.oemdev.dwIOTray = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwIOOutput":
                                dm.oemdev.dwIOOutput = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtUse":
                                dm.oemdev.dwPrtUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtSide":
                                dm.oemdev.dwPrtSide = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtColorFront":
                                dm.oemdev.dwPrtColorFront = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtColorBack":
                                dm.oemdev.dwPrtColorBack = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtMediaFront":
                                dm.oemdev.dwPrtMediaFront = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtMediaBack":
                                dm.oemdev.dwPrtMediaBack = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "strPrtMediaUserFront":
                                dm.oemdev.strPrtMediaUserFront = sub_prop.Value.GetValue<string>();
                                break;
                            case "strPrtMediaUserBack":
                                dm.oemdev.strPrtMediaUserBack = sub_prop.Value.GetValue<string>();
                                break;
                            case "dwPrtRibbon":
                                dm.oemdev.dwPrtRibbon = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtQuality":
                                dm.oemdev.dwPrtQuality = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtSpeed":
                                dm.oemdev.dwPrtSpeed = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtHeatControl":
                                dm.oemdev.dwPrtHeatControl = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtFlipFront":
                                dm.oemdev.dwPrtFlipFront = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtFlipBack":
                                dm.oemdev.dwPrtFlipBack = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtDither":
                                dm.oemdev.dwPrtDither = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtRibbonSplit":
                                dm.oemdev.dwPrtRibbonSplit = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtUse2":
                                dm.oemdev.dwPrtUse2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtSide2":
                                dm.oemdev.dwPrtSide2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtColorFront2":
                                dm.oemdev.dwPrtColorFront2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtColorBack2":
                                dm.oemdev.dwPrtColorBack2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtMediaFront2":
                                dm.oemdev.dwPrtMediaFront2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtMediaBack2":
                                dm.oemdev.dwPrtMediaBack2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "strPrtMediaUserFront2":
                                dm.oemdev.strPrtMediaUserFront2 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strPrtMediaUserBack2":
                                dm.oemdev.strPrtMediaUserBack2 = sub_prop.Value.GetValue<string>();
                                break;
                            case "dwPrtRibbon2":
                                dm.oemdev.dwPrtRibbon2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtQuality2":
                                dm.oemdev.dwPrtQuality2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtSpeed2":
                                dm.oemdev.dwPrtSpeed2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtHeatControl2":
                                dm.oemdev.dwPrtHeatControl2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtFlipFront2":
                                dm.oemdev.dwPrtFlipFront2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtFlipBack2":
                                dm.oemdev.dwPrtFlipBack2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtDither2":
                                dm.oemdev.dwPrtDither2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtRibbonSplit2":
                                dm.oemdev.dwPrtRibbonSplit2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamUse":
                                dm.oemdev.dwLamUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamSide":
                                dm.oemdev.dwLamSide = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamOverlay":
                                dm.oemdev.dwLamOverlay = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamUse2":
                                dm.oemdev.dwLamUse2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamSide2":
                                dm.oemdev.dwLamSide2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwLamReserved2":
                                dm.oemdev.dwLamReserved2 = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncUse":
                                dm.oemdev.dwEncUse = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncModule":
                                dm.oemdev.dwEncModule = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncInCoer":
                                dm.oemdev.dwEncInCoer = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncInOption":
                                dm.oemdev.dwEncInOption = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncInMagFlip":
                                dm.oemdev.dwEncInMagFlip = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncInEncoding":
                                dm.oemdev.dwEncInEncoding = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "strEncInTrack1":
                                dm.oemdev.strEncInTrack1 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncInTrack2":
                                dm.oemdev.strEncInTrack2 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncInTrack3":
                                dm.oemdev.strEncInTrack3 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncInJISTrack":
                                dm.oemdev.strEncInJISTrack = sub_prop.Value.GetValue<string>();
                                break;
                            case "dwEncExCoer":
                                dm.oemdev.dwEncExCoer = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncExOption":
                                dm.oemdev.dwEncExOption = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncExMagFlip":
                                dm.oemdev.dwEncExMagFlip = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncExEncoding":
                                dm.oemdev.dwEncExEncoding = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "strEncExTrack1":
                                dm.oemdev.strEncExTrack1 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncExTrack2":
                                dm.oemdev.strEncExTrack2 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncExTrack3":
                                dm.oemdev.strEncExTrack3 = sub_prop.Value.GetValue<string>();
                                break;
                            case "strEncExJISTrack":
                                dm.oemdev.strEncExJISTrack = sub_prop.Value.GetValue<string>();
                                break;
                            case "dwASCorrectColor":
                                dm.oemdev.dwASCorrectColor = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASCorrectMono":
                                dm.oemdev.dwASCorrectMono = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASCorrectOverlay":
                                dm.oemdev.dwASCorrectOverlay = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncInMagRepeat":
                                dm.oemdev.dwEncInMagRepeat = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwEncExMagRepeat":
                                dm.oemdev.dwEncExMagRepeat = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwOptSeparate":
                                dm.oemdev.dwOptSeparate = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwASFastAlignment":
                                dm.oemdev.dwASFastAlignment = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "dwPrtAntiAliasing":
                                dm.oemdev.dwPrtAntiAliasing = sub_prop.Value.GetValue<Int32>();
                                break;
                            case "reserved":
                                // 32 here and 564 below are the byte lengths handed to
                                // Lib.ConvertStringToByteArray for the two reserved areas.
                                dm.oemdev.reserved = Lib.ConvertStringToByteArray(sub_prop.Value.GetValue<string>(), 32);
                                break;
                        }
                    }
                    continue;
                }
                if (prop.Key == "reserved")
                {
                    // The top-level reserved value must be a JSON string, or GetValue<string>
                    // throws.
                    dm.reserved = Lib.ConvertStringToByteArray(prop.Value.GetValue<string>(), 564);
                    continue;
                }
            }
            return true;
        }
    }
}

/*
 * Exposes card-printer operations as handlers that take a JSON argument array and a ref console
 * message, and return a uint status where 0 means success. Most handlers read optional positional
 * arguments, keeping a built-in default for any that is missing or null. They then call the smart
 * object and turn a nonzero result into a short message. SetPrinterSettings and InitPrinter read
 * the settings struct for the current DeviceCtx.DeviceGroup, change it, write it back, and record
 * PrintSide, ResolutionDiv or Dpi in DeviceCtx. Later calls read that shared state: DCLPrint
 * defaults its side to PrintSide, and DrawBarcode and DrawText divide sizes by ResolutionDiv.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json.Nodes;
using SC2;

namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
        /// <summary>
        /// Applies a caller-supplied settings object to the printer; the object is argument 0 and
        /// must be a JSON object. For the current device group it reads the settings struct from
        /// the device, passes it with the JSON to the matching SetDevmode helper, and writes it
        /// back. With no argument or a null one, an empty object is passed on. Returns 0 on
        /// success, the device status with "set failed" on failure, or ERR_INVALID_PARAM for an
        /// unknown group.
        /// </summary>
        public uint SetPrinterSettings(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            var devmode = new JsonObject();

            if (params_size > 0 && func_args[0] != null)
            {
                // The explicit cast throws InvalidCastException if argument 0 is a JSON array or
                // value instead of an object; nothing here catches it.
                devmode = (JsonObject)func_args[0];
            }

            bool flip = false;
            // The flip result decides whether a both-sides request (dwPrtSide 2) is kept in the
            // 31/51, 32/52/62 and 81 groups. If this call itself fails, the whole switch is
            // skipped and the method ends with "set failed" and this status.
            ret = smart.IsFlippable(ref flip);

            if(ret == 0)
            {
                switch (DeviceCtx.DeviceGroup)
                {
                    case CSC2.SMART_DEVGROUP.GROUP_SMART30:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART50:
                        SmartComm2.SMART50_DEVMODE devmode50 = new SmartComm2.SMART50_DEVMODE();
                        // Reading first means the struct handed to SetDevmode50 starts from the
                        // device's current settings rather than a freshly constructed one.
                        ret = smart.GetPrinterSettings(ref devmode50);
                        if (ret == 0)
                        {
                            SetDevmode50(devmode, ref devmode50);
                            ret = smart.SetPrinterSettings(devmode50);
                            // This group records dwDocPrintSide, but it neither reduces a
                            // both-sides request nor updates ResolutionDiv.
                            DeviceCtx.PrintSide = devmode50.oemdev.dwDocPrintSide;
                        }

                        // This message is replaced by "set failed" at the end of the method,
                        // because ret is still nonzero there.
                        if (ret != 0)
                            console_msg = "failed";

                        break;

                    case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                        SmartComm2.SMART51_DEVMODE devmode51 = new SmartComm2.SMART51_DEVMODE();
                        ret = smart.GetPrinterSettings2(ref devmode51);
                        // A read failure leaves ret nonzero, so the method goes to the final "set
                        // failed" branch without touching DeviceCtx.
                        if (ret != 0)
                            break;

                        SetDevmode51(devmode, ref devmode51);

                        // A single-sided device asked for both sides is set to side 0 instead of
                        // failing. The warning survives only if the write below succeeds.
                        if (!flip && devmode51.oemdev.dwPrtSide == 2)
                        {
                            console_msg = "warn : Single Printer Can't Set PrintSide Both";
                            devmode51.oemdev.dwPrtSide = 0;
                        }

                        ret = smart.SetPrinterSettings2(devmode51);
                        // PrintSide and ResolutionDiv are recorded from the struct even when
                        // SetPrinterSettings2 returns an error.
                        DeviceCtx.PrintSide = devmode51.oemdev.dwPrtSide;

                        // ResolutionDiv is the divisor that DrawBarcode applies to textSize and
                        // DrawText applies to width. 0x01 gives 2, 0x02 gives 4, and 0x00, 0x03 or
                        // any other value gives 1. For example, with 0x02 a DrawText width of 300
                        // becomes 75.
                        switch (devmode51.oemdev.dwASResolution)
                        {
                            case 0x00: DeviceCtx.ResolutionDiv = 1; break;
                            case 0x01: DeviceCtx.ResolutionDiv = 2; break;
                            case 0x02: DeviceCtx.ResolutionDiv = 4; break;
                            case 0x03: DeviceCtx.ResolutionDiv = 1; break;
                            default: DeviceCtx.ResolutionDiv = 1; break;
                        }

                        break;

                    case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                        // Same read, merge, side check, write and ResolutionDiv sequence as the
                        // 31/51 group, using the 52 struct and SetDevmode52.
                        SmartComm2.SMART52_DEVMODE devmode52 = new SmartComm2.SMART52_DEVMODE();
                        ret = smart.GetPrinterSettings2(ref devmode52);
                        if (ret != 0)
                            break;

                        SetDevmode52(devmode, ref devmode52);

                        if (!flip && devmode52.oemdev.dwPrtSide == 2)
                        {
                            console_msg = "warn : Single Printer Can't Set PrintSide Both";
                            devmode52.oemdev.dwPrtSide = 0;
                        }

                        ret = smart.SetPrinterSettings2(devmode52);
                        DeviceCtx.PrintSide = devmode52.oemdev.dwPrtSide;

                        switch (devmode52.oemdev.dwASResolution)
                        {
                            case 0x00: DeviceCtx.ResolutionDiv = 1; break;
                            case 0x01: DeviceCtx.ResolutionDiv = 2; break;
                            case 0x02: DeviceCtx.ResolutionDiv = 4; break;
                            case 0x03: DeviceCtx.ResolutionDiv = 1; break;
                            default: DeviceCtx.ResolutionDiv = 1; break;
                        }

                        break;

                    case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                        // The 81 groups follow the same sequence, but the side check, the write
                        // and the DeviceCtx updates run only when the read succeeded.
                        SmartComm2.SMART81_DEVMODE devmode81 = new SmartComm2.SMART81_DEVMODE();
                        ret = smart.GetPrinterSettings2(ref devmode81);

                        if (ret == 0)
                        {
                            SetDevmode81(devmode, ref devmode81);

                            if (!flip && devmode81.oemdev.dwPrtSide == 2)
                            {
                                console_msg = "warn : Single Printer Can't Set PrintSide Both";
                                devmode81.oemdev.dwPrtSide = 0;
                            }

                            ret = smart.SetPrinterSettings2(devmode81);
                            DeviceCtx.PrintSide = devmode81.oemdev.dwPrtSide;

                            switch (devmode81.oemdev.dwASResolution)
                            {
                                case 0x00: DeviceCtx.ResolutionDiv = 1; break;
                                case 0x01: DeviceCtx.ResolutionDiv = 2; break;
                                case 0x02: DeviceCtx.ResolutionDiv = 4; break;
                                case 0x03: DeviceCtx.ResolutionDiv = 1; break;
                                default: DeviceCtx.ResolutionDiv = 1; break;
                            }
                        }

                        if (ret != 0)
                            console_msg = "failed";

                        break;

                    default:
                        // An unsupported group returns ERR_INVALID_PARAM directly, so the final
                        // "set failed" message is never applied to it.
                        console_msg = "failed : this device is not supported yet";
                        return (uint)ERROR_CODE.ERR_INVALID_PARAM;
                }
            }

            // Any nonzero device status overwrites earlier warnings with "set failed"; on success,
            // a side-reduction warning set inside the switch is kept.
            if (ret != 0)
            {
                console_msg = "set failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Sets up printing from up to five positional arguments: orientation (default 2),
        /// printSide (0), printMode (0), a color profile name, and rotate180 (false). It closes any
        /// open document and reads the group's settings struct. It then sets orientation, side,
        /// quality and the optional flip, writes the struct back, and stores PrintSide and Dpi in
        /// DeviceCtx. Returns 0, the failing device status with a message, or ERR_INVALID_PARAM for
        /// an unknown group.
        /// </summary>
        public uint InitPrinter(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;
            short orientation = 2;
            int printSide = 0;
            int printMode = 0;
            string color = "";
            bool rotate180 = false;

            // Each cast throws if the element is of a kind that can't be converted, such as a
            // string where a number is expected; none of these casts is caught.
            if (params_size > 0 && func_args[0] != null)
                orientation = (short)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                printSide = (int)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                printMode = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                color = (string)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                rotate180 = (bool)func_args[4];

            InitOptions initOptions = new InitOptions
            {
                orientation = orientation,
                printSide = printSide,
                printMode = printMode,
                rotate180 = rotate180
            };

            // The color argument never reaches the device. A non-empty value only sets this
            // warning, which later messages in the method may replace.
            if (!color.Equals(""))
                console_msg = "warning : color profile option is for Linux only.\n\tIf you want to change color profile,\n\tAdd ColorProfile-SMART81 or ColorProfile-SMART81H to smartcomm2.ini\n\tand OpenDevice Again.";

            // The current document is closed before any settings change. A failure here is
            // reported as "Set Config failed" only after IsFlippable has run.
            ret = smart.CloseDocument();

            bool flip = false;
            // The status of this call is not checked; if flip is left false, a both-sides request
            // below is reduced to side 0.
            smart.IsFlippable(ref flip);

            if (ret != 0)
            {
                console_msg = "failed : Set Config failed";
                return ret;
            }

            switch (DeviceCtx.DeviceGroup)
            {
                case CSC2.SMART_DEVGROUP.GROUP_SMART30:
                case CSC2.SMART_DEVGROUP.GROUP_SMART50:
                    SmartComm2.SMART50_DEVMODE devmode50 = new SmartComm2.SMART50_DEVMODE();

                    ret = smart.GetPrinterSettings(ref devmode50);
                    if (ret != 0)
                    {
                        console_msg = "failed : Get PrinterSettings failed";
                        return ret;
                    }

                    // Only orientation, side, quality and, with rotate180, the flip field are
                    // changed; the rest of the struct keeps the values just read.
                    devmode50.devmode.dmOrientation = initOptions.orientation;
                    devmode50.oemdev.dwDocPrintSide = initOptions.printSide;

                    // For this group the both-sides value tested is 1, the same value DCLPrint
                    // tests. The other groups test dwPrtSide against 2.
                    if (!flip && initOptions.printSide == 1)
                    {
                        console_msg = "warn : Single Printer Can't Set PrintSide Both";
                        devmode50.oemdev.dwDocPrintSide = 0;
                    }

                    devmode50.oemdev.dwDocQuality = initOptions.printMode;

                    // When rotate180 is false, dwDocFlip keeps the value read from the device.
                    if (initOptions.rotate180)
                        devmode50.oemdev.dwDocFlip = 0x03;

                    ret = smart.SetPrinterSettings(devmode50);
                    DeviceCtx.PrintSide = devmode50.oemdev.dwDocPrintSide;
                    // Dpi is copied from dmPrintQuality as read, since this method never changes
                    // that field.
                    DeviceCtx.Dpi = devmode50.devmode.dmPrintQuality;
                    break;

                case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                    SmartComm2.SMART51_DEVMODE devmode51 = new SmartComm2.SMART51_DEVMODE();

                    ret = smart.GetPrinterSettings2(ref devmode51);
                    if (ret != 0)
                    {
                        console_msg = "failed : Get PrinterSettings failed";
                        return ret;
                    }

                    devmode51.devmode.dmOrientation = initOptions.orientation;
                    devmode51.oemdev.dwPrtSide = initOptions.printSide;

                    if (!flip && initOptions.printSide == 2)
                    {
                        console_msg = "warn : Single Printer Can't Set PrintSide Both";
                        devmode51.oemdev.dwPrtSide = 0;
                    }

                    devmode51.oemdev.dwPrtQuality = initOptions.printMode;

                    // The front flip is always set when rotating. The back flip is set only when
                    // initOptions asked for side 2, so it is still set even after a single-sided
                    // device had dwPrtSide reduced to 0.
                    if (initOptions.rotate180)
                    {
                        devmode51.oemdev.dwPrtFlipFront = 0x03;

                        if (initOptions.printSide == 2)
                            devmode51.oemdev.dwPrtFlipBack = 0x03;
                    }

                    ret = smart.SetPrinterSettings2(devmode51);
                    DeviceCtx.PrintSide = devmode51.oemdev.dwPrtSide;
                    DeviceCtx.Dpi = devmode51.devmode.dmPrintQuality;
                    break;

                // The 32/52/62 and 81 groups repeat the 31/51 steps with their own struct types.
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                    SmartComm2.SMART52_DEVMODE devmode52 = new SmartComm2.SMART52_DEVMODE();

                    ret = smart.GetPrinterSettings2(ref devmode52);
                    if (ret != 0)
                    {
                        console_msg = "failed : Get PrinterSettings failed";
                        return ret;
                    }

                    devmode52.devmode.dmOrientation = initOptions.orientation;
                    devmode52.oemdev.dwPrtSide = initOptions.printSide;

                    if (!flip && initOptions.printSide == 2)
                    {
                        console_msg = "warn : Single Printer Can't Set PrintSide Both";
                        devmode52.oemdev.dwPrtSide = 0;
                    }

                    devmode52.oemdev.dwPrtQuality = initOptions.printMode;

                    if (initOptions.rotate180)
                    {
                        devmode52.oemdev.dwPrtFlipFront = 0x03;

                        if (initOptions.printSide == 2)
                            devmode52.oemdev.dwPrtFlipBack = 0x03;
                    }

                    ret = smart.SetPrinterSettings2(devmode52);
                    DeviceCtx.PrintSide = devmode52.oemdev.dwPrtSide;
                    DeviceCtx.Dpi = devmode52.devmode.dmPrintQuality;
                    break;

                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    SmartComm2.SMART81_DEVMODE devmode81 = new SmartComm2.SMART81_DEVMODE();

                    ret = smart.GetPrinterSettings2(ref devmode81);
                    if (ret != 0)
                    {
                        console_msg = "failed : Get PrinterSettings failed";
                        return ret;
                    }

                    devmode81.devmode.dmOrientation = initOptions.orientation;
                    devmode81.oemdev.dwPrtSide = initOptions.printSide;

                    if (!flip && initOptions.printSide == 2)
                    {
                        console_msg = "warn : Single Printer Can't Set PrintSide Both";
                        devmode81.oemdev.dwPrtSide = 0;
                    }

                    devmode81.oemdev.dwPrtQuality = initOptions.printMode;

                    if (initOptions.rotate180)
                    {
                        devmode81.oemdev.dwPrtFlipFront = 0x03;

                        if (initOptions.printSide == 2)
                            devmode81.oemdev.dwPrtFlipBack = 0x03;
                    }

                    ret = smart.SetPrinterSettings2(devmode81);
                    DeviceCtx.PrintSide = devmode81.oemdev.dwPrtSide;
                    DeviceCtx.Dpi = devmode81.devmode.dmPrintQuality;
                    break;

                default:
                    // An unknown group returns ERR_INVALID_PARAM without writing any settings,
                    // although CloseDocument has already run.
                    console_msg = "failed : this printer model is not supported yet";
                    return (uint)ERROR_CODE.ERR_INVALID_PARAM;
            }

            // A write failure replaces any earlier warning with "failed"; on success, the
            // side-reduction or color warning is kept.
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Unlike Print below, this handler does not check DeviceCtx.ShouldPrint, so every call
        /// reaches the device.
        /// </summary>
        public uint PrintInitialized(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;

            ret = smart.Print();
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Passes the device status through unchanged; console_msg is cleared on success and set to
        /// "failed" otherwise.
        /// </summary>
        public uint CardIn(JsonArray func_args, ref string console_msg)
        {
            var ret = smart.CardIn();

            console_msg = ret == 0 ? "" : "failed";

            return ret;
        }

        /// <summary>
        /// Same pattern as CardIn, calling CardInBack.
        /// </summary>
        public uint CardInBack(JsonArray func_args, ref string console_msg)
        {
            var ret = smart.CardInBack();

            console_msg = ret == 0 ? "" : "failed";

            return ret;
        }

        public uint CardEject(JsonArray func_args, ref string console_msg)
        {
            var ret = smart.CardEject();

            // ResetCardAtr runs whatever CardEject returned, unlike CardOut2, which calls it only
            // on success.
            device_session.ResetCardAtr();
            console_msg = ret == 0 ? "" : "failed";

            return ret;
        }

        /// <summary>
        /// Argument 0 selects the image type passed to CardOut2, with a default of 1.
        /// </summary>
        public uint CardOut2(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;
            int imagetype = 1;

            if (params_size > 0 && func_args[0] != null)
                imagetype = (int)func_args[0];

            ret = smart.CardOut2(imagetype);
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                device_session.ResetCardAtr();
                return ret;
            }
        }

        /// <summary>
        /// Draws a barcode from up to 13 positional arguments: layer, mode, x, y, w, h, background
        /// red, green and blue, type name, text size, data and extra data. Only textSize is scaled
        /// by DeviceCtx.ResolutionDiv; position and size pass through unchanged.
        /// </summary>
        public uint DrawBarcode(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 450;
            int y = 250;
            int w = 450;
            int h = 100;

            int bgRed = 0x00;
            int bgGreen = 0x00;
            int bgBlue = 0x00;

            string type = "CODE128(B)";
            int textSize = 10;
            string data = "Data";
            string extern_data = "";

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                bgRed = (int)func_args[6];

            if (params_size > 7 && func_args[7] != null)
                bgGreen = (int)func_args[7];

            if (params_size > 8 && func_args[8] != null)
                bgBlue = (int)func_args[8];

            if (params_size > 9 && func_args[9] != null)
                type = (string)func_args[9];

            if (params_size > 10 && func_args[10] != null)
                textSize = (int)func_args[10];

            if (params_size > 11 && func_args[11] != null)
                data = (string)func_args[11];

            if (params_size > 12 && func_args[12] != null)
                extern_data = (string)func_args[12];

            // Integer division truncates: the default textSize of 10 becomes 5 when ResolutionDiv
            // is 2, and 2 when it is 4.
            textSize = textSize / DeviceCtx.ResolutionDiv;

            // Packs the color with red in the low byte. For example, red 255, green 128 and blue 0
            // give 255 + (128 << 8) = 33023 (0x0080FF). Each component is expected in 0..255,
            // since a larger value spills into the next component's bits.
            int bgColor = bgRed | (bgGreen << 8) | (bgBlue << 16);

            ret = smart.DrawBarcode(layer, mode, x, y, w, h, bgColor, type, textSize, data, extern_data);
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Draws a line from up to 11 positional arguments: layer, mode, x, y, w, h, thickness
        /// (default 8), line style (default 0), then red, green and blue. No value is scaled by
        /// ResolutionDiv.
        /// </summary>
        public uint DrawLine(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 450;
            int y = 250;
            int w = 450;
            int h = 100;
            int thickness = 0x08;
            int lineStyle = 0x00;

            int iRed = 0x00;
            int iGreen = 0x00;
            int iBlue = 0x00;

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                thickness = (int)func_args[6];

            if (params_size > 7 && func_args[7] != null)
                lineStyle = (int)func_args[7];

            if (params_size > 8 && func_args[8] != null)
                iRed = (int)func_args[8];

            if (params_size > 9 && func_args[9] != null)
                iGreen = (int)func_args[9];

            if (params_size > 10 && func_args[10] != null)
                iBlue = (int)func_args[10];

            int iColor = iRed | (iGreen << 8) | (iBlue << 16);

            ret = smart.DrawLine(layer, mode, x, y, w, h, thickness, lineStyle, iColor);
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Draws a rectangle from up to 9 positional arguments: layer, mode, x, y, w, h, then red,
        /// green and blue, packed the same way as in DrawBarcode.
        /// </summary>
        public uint DrawRect(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 450;
            int y = 250;
            int w = 450;
            int h = 100;

            int iRed = 0x00;
            int iGreen = 0x00;
            int iBlue = 0x00;

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                iRed = (int)func_args[6];

            if (params_size > 7 && func_args[7] != null)
                iGreen = (int)func_args[7];

            if (params_size > 8 && func_args[8] != null)
                iBlue = (int)func_args[8];

            int iColor = iRed | (iGreen << 8) | (iBlue << 16);

            ret = smart.DrawRect(layer, mode, x, y, w, h, iColor);
            if (ret != 0)
            {
                console_msg = "failed";
                return ret;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Draws text from up to 14 positional arguments, ending with the face name, style byte,
        /// font height and the text itself. It fills a DRAWTEXT2INFO with no rotation, font width 0
        /// and no font option, then calls DrawText2. The success message lists the values actually
        /// used, including defaults and the scaled width.
        /// </summary>
        public uint DrawText(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 100;
            int y = 200;
            int w = 300;
            int h = 400;
            int iAlign = 0x01;
            int iRed = 0x00;
            int iGreen = 0x00;
            int iBlue = 0x00;
            string faceName = "Arial";
            byte uStyle = 0x00;
            int iHeight = 18;
            string strText = "Default Text";

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                iAlign = (int)func_args[6];

            if (params_size > 7 && func_args[7] != null)
                iRed = (int)func_args[7];

            if (params_size > 8 && func_args[8] != null)
                iGreen = (int)func_args[8];

            if (params_size > 9 && func_args[9] != null)
                iBlue = (int)func_args[9];

            if (params_size > 10 && func_args[10] != null)
                faceName = (string)func_args[10];

            if (params_size > 11 && func_args[11] != null)
                uStyle = (byte)func_args[11];

            if (params_size > 12 && func_args[12] != null)
                iHeight = (int)func_args[12];

            if (params_size > 13 && func_args[13] != null)
                strText = (string)func_args[13];

            // Only the width is divided by ResolutionDiv; x, y, h and the font height are not.
            // With the default w of 300 and a ResolutionDiv of 4, the box width becomes 75.
            w /= DeviceCtx.ResolutionDiv;

            int ribbon_type = 0;
            // The status of GetRibbonType is not checked; if the call leaves ribbon_type at 0, the
            // test below does not trigger.
            ret = smart.GetRibbonType(ref ribbon_type);
            // Mode 0x01 is refused with the fixed status 0x80000004 when the ribbon type is 3, 4,
            // 5 or 6; any other combination goes on to drawing.
            if(Array.Exists(new int[] {3,4,5,6}, type => type == ribbon_type) && mode == 0x01)
            {
                console_msg = "failed : ribbon type mismatch";
                return 0x80000004;                
            }


            SmartComm2.DRAWTEXT2INFO dTextInfo = new SmartComm2.DRAWTEXT2INFO();
            dTextInfo.x = x;
            dTextInfo.y = y;
            dTextInfo.cx = w;
            dTextInfo.cy = h;
            dTextInfo.rotate = RotateDegree.ROTATE_0_DEGREE;
            dTextInfo.align = iAlign;
            dTextInfo.color = iRed | (iGreen << 8) | (iBlue << 16);
            dTextInfo.fontHeight = iHeight;
            dTextInfo.fontWidth = 0;
            dTextInfo.option = FONT_OPTION.FONT_OPTION_NONE;
            dTextInfo.style = uStyle;
            dTextInfo.szFaceName = faceName;

            // ret is overwritten here, so the GetRibbonType status never reaches the caller.
            ret = smart.DrawText2(layer, mode, dTextInfo, strText);
            if (ret != 0)
            {
                // The failure message lists the parameters without layer and mode, while the
                // success message below includes them.
                console_msg = "failed : " +
                x + ", " +
                y + ", " +
                w + ", " +
                h + ", " +
                iAlign + ", " +
                iRed + ", " +
                iGreen + ", " +
                iBlue + ", " +
                faceName + ", " +
                uStyle + ", " +
                iHeight + ", " +
                strText;

                return ret;
            }
            else
            {
                console_msg = layer + ", " + mode + ", " +
                x + ", " +
                y + ", " +
                w + ", " +
                h + ", " +
                iAlign + ", " +
                iRed + ", " +
                iGreen + ", " +
                iBlue + ", " +
                faceName + ", " +
                uStyle + ", " +
                iHeight + ", " +
                strText;
                return ret;
            }
        }

        /// <summary>
        /// Draws an image from up to 7 positional arguments: layer, mode, x, y, w, h and the image.
        /// The image is either a path that IsFilePath accepts or base64 data. Base64 input is
        /// decoded, saved as a BMP named tmp.bmp in the system temp folder, and that path is passed
        /// to the device instead.
        /// </summary>
        public uint DrawImage(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;
            // DrawImage2 uses the same fixed file name, so each conversion overwrites the previous
            // file.
            string tmpPath = Path.Combine(Path.GetTempPath(), "tmp.bmp");

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 100;
            int y = 200;
            int w = 300;
            int h = 400;
            string image = "no image";

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                image = (string)func_args[6];

            string delimiter = ";base64,";

            if (!IsFilePath(image))
            {
                string base64;

                // A data URI such as "data:image/png;base64,XYZ" is cut to the text after the
                // first ";base64,", which here is "XYZ". Without that marker, the whole string is
                // taken as base64.
                if (image.Contains(delimiter))
                {
                    base64 = image.Substring(image.IndexOf(delimiter) + delimiter.Length);
                }
                else
                {
                    base64 = image;
                }

                try
                {
                    // Image.FromStream reads any format System.Drawing supports, and Save writes
                    // it back out as BMP.
                    using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
                    using (var bitmap = Image.FromStream(stream))
                        bitmap.Save(tmpPath, ImageFormat.Bmp);

                    image = tmpPath;
                }
                catch (Exception)
                {
                    // Both invalid base64, which makes FromBase64String throw, and undecodable
                    // image data land here. They return ERR_INVALID_PARAM before the ribbon check
                    // runs.
                    console_msg = "failed : bad image";
                    return (uint)ERROR_CODE.ERR_INVALID_PARAM;
                }
            }
            
            int ribbon_type = 0;
            ret = smart.GetRibbonType(ref ribbon_type);
            if(Array.Exists(new int[] {3,4,5,6}, type => type == ribbon_type) && mode == 0x01)
            {
                console_msg = "failed : ribbon type mismatch";
                return 0x80000004;                
            }
            
            // For base64 input, image now holds the temp BMP path; a file path argument is passed
            // as given.
            ret = smart.DrawImage(layer, mode, x, y, w, h, image);
            if (ret != 0)
            {
                // Both messages echo layer, mode and the placement box, but not the image
                // argument.
                console_msg = "failed : " +
                layer + ", " +
                mode + ", " +
                x + ", " +
                y + ", " +
                w + ", " +
                h;
                return ret;
            }
            else
            {
                console_msg = layer + ", " + mode + ", " +
                x + ", " +
                y + ", " +
                w + ", " +
                h;
                return ret;
            }
        }

        /// <summary>
        /// Same flow as DrawImage, with two more positional arguments before the image: flipMode
        /// (default 0x00) and compressType (default 0x11). Both are passed to DrawImage2 unchanged,
        /// and the image moves to argument 8.
        /// </summary>
        public uint DrawImage2(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;
            string tmpPath = Path.Combine(Path.GetTempPath(), "tmp.bmp");

            byte layer = 0x00;
            byte mode = 0x02;
            int x = 100;
            int y = 200;
            int w = 300;
            int h = 400;
            int flipMode = 0x00;
            byte compressType = 0x11;
            string image = "no image";

            if (params_size > 0 && func_args[0] != null)
                layer = (byte)func_args[0];

            if (params_size > 1 && func_args[1] != null)
                mode = (byte)func_args[1];

            if (params_size > 2 && func_args[2] != null)
                x = (int)func_args[2];

            if (params_size > 3 && func_args[3] != null)
                y = (int)func_args[3];

            if (params_size > 4 && func_args[4] != null)
                w = (int)func_args[4];

            if (params_size > 5 && func_args[5] != null)
                h = (int)func_args[5];

            if (params_size > 6 && func_args[6] != null)
                flipMode = (int)func_args[6];

            if (params_size > 7 && func_args[7] != null)
                compressType = (byte)func_args[7];

            if (params_size > 8 && func_args[8] != null)
                image = (string)func_args[8];

            string delimiter = ";base64,";

            if (!IsFilePath(image))
            {
                string base64;

                if (image.Contains(delimiter))
                {
                    base64 = image.Substring(image.IndexOf(delimiter) + delimiter.Length);
                }
                else
                {
                    base64 = image;
                }

                try
                {
                    using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
                    using (var bitmap = Image.FromStream(stream))
                        bitmap.Save(tmpPath, ImageFormat.Bmp);

                    image = tmpPath;
                }
                catch (Exception)
                {
                    console_msg = "failed : bad image";
                    return (uint)ERROR_CODE.ERR_INVALID_PARAM;
                }
            }

            int ribbon_type = 0;
            ret = smart.GetRibbonType(ref ribbon_type);
            if(Array.Exists(new int[] {3,4,5,6}, type => type == ribbon_type) && mode == 0x01)
            {
                console_msg = "failed : ribbon type mismatch";
                return 0x80000004;                
            }

            ret = smart.DrawImage2(layer, mode, x, y, w, h, flipMode, compressType, image);
            if (ret != 0)
            {
                console_msg = "failed : " +
                layer + ", " +
                mode + ", " +
                x + ", " +
                y + ", " +
                w + ", " +
                h;
                return ret;
            }
            else
            {
                console_msg = layer + ", " + mode + ", " +
                x + ", " +
                y + ", " +
                w + ", " +
                h;
                return ret;
            }
        }

        /// <summary>
        /// Prints with the side from argument 0, or else with DeviceCtx.PrintSide as last stored by
        /// SetPrinterSettings or InitPrinter. A side of 0x01 on a device that IsFlippable reports
        /// as single-sided is changed to 0. The device call is made only when DeviceCtx.ShouldPrint
        /// is true.
        /// </summary>
        public uint DCLPrint(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;
            int params_size = func_args.Count;

            int side = DeviceCtx.PrintSide;

            if (params_size > 0 && func_args[0] != null)
                side = (int)func_args[0];

            bool flip = false;
            ret = smart.IsFlippable(ref flip);

            // If IsFlippable fails and leaves flip false, a side of 1 is reduced to 0 as well.
            // Only the value 1 is tested here, so a side of 2 passes through unchanged.
            if (!flip && side == 0x01)
            {
                console_msg = "warn : Single Printer Can't Set PrintSide Both";
                side = 0;
            }

            // When ShouldPrint is false nothing is printed, and the method returns IsFlippable's
            // status with an empty message.
            if (DeviceCtx.ShouldPrint)
            {
                ret = smart.DCLPrint(side);
                if (ret != 0)
                {
                    console_msg = "failed : " + ret + ", " + side;
                    return ret;
                }
            }

            // This clears the side-reduction warning on every path that gets this far.
            console_msg = "";
            return ret;
        }

        /// <summary>
        /// Calls the device's Print only when DeviceCtx.ShouldPrint is true; otherwise it returns 0
        /// with an empty message. On failure the message includes the numeric status.
        /// </summary>
        public uint Print(JsonArray func_args, ref string console_msg)
        {
            uint ret = 0;

            if (DeviceCtx.ShouldPrint)
            {
                ret = smart.Print();
                if (ret != 0)
                {
                    console_msg = "failed : " + ret;
                    return ret;
                }
            }

            console_msg = "";
            return ret;
        }

        /// <summary>
        /// Unlike Print, this handler skips the ShouldPrint check, and on failure it reports only
        /// "failed" without the status.
        /// </summary>
        public uint DoPrint(JsonArray func_args, ref string console_msg)
        {
            var ret = smart.DoPrint();

            console_msg = ret == 0 ? "" : "failed";

            return ret;
        }

        /// <summary>
        /// Same status pass-through as DoPrint, calling DoCleaning.
        /// </summary>
        public uint DoCleaning(JsonArray func_args, ref string console_msg)
        {
            var ret = smart.DoCleaning();

            console_msg = ret == 0 ? "" : "failed";

            return ret;
        }
    }
}

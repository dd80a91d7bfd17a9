/*
 * Wraps one CSC2 SDK object in command methods that take a JsonArray of optional positional
 * arguments, use defaults for missing ones, call the SDK and report back through a uint status
 * plus ref strings for a result and a console message. Device identity and state live in an
 * SC2DeviceSession that can be replaced, and its context (DeviceCtx) is filled when a device is
 * opened and read later, for example by GetTemperature to choose a query by device group. The open
 * methods close any open device and reset the context before opening. The close and cloud methods
 * call CloseNetServer before the SDK close whenever IsNetServerDisconnected returns false. The
 * Compat methods reshape argument arrays in place before handing them to the drawing methods.
 */
namespace TelriRio;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

using SC2;

public abstract partial class SC2CoreService
{
    /// <summary>
    /// SDK instance created once in the constructor; every device call in this class goes through
    /// it, whichever session is bound at the time.
    /// </summary>
    protected readonly CSC2 smart;

    /// <summary>
    /// Not readonly, so BindDeviceSession can replace it; every DeviceCtx read goes through this
    /// field, so after a swap all context reads and writes reach the new session's device.
    /// </summary>
    protected SC2DeviceSession device_session;

    protected SC2DeviceSession DeviceSession => device_session;
    /// <summary>
    /// Resolved on every access rather than cached, so it always follows the currently bound
    /// session.
    /// </summary>
    protected SC2DeviceContext DeviceCtx => device_session.Device;

    public const string DUALI_READER_1 = "DE-ABCM"; // DUALi reader name
    public const string NEW_DUALI_READER_2 = "DUALi"; // new DUALi reader name

    /// <summary>
    /// Status returned by DrawImageCompat when the accumulator rejects a chunk of image data.
    /// </summary>
    private const uint ERR_RECEIVED_DATA_TOO_LARGE = 0x80000042;

    protected string PBK_STRING = "PBK_PLACEHOLDER";

    /// <summary>
    /// Starts with a fresh session and context and puts placeholder text in the description and
    /// reader names. Because those names are non-empty, SetPrinterInfo will not replace them unless
    /// something empties them first.
    /// </summary>
    public SC2CoreService()
    {
        smart = new CSC2();
        device_session = new SC2DeviceSession(new SC2DeviceContext());
        DeviceCtx.DeviceDescription = "No Device Description";
        DeviceCtx.RfReader = "No Reader Name";
        DeviceCtx.IcReader = "No Reader Name";
    }

    /// <summary>
    /// Null is rejected so that DeviceCtx never dereferences a null session; the previous session
    /// is dropped without any close or reset.
    /// </summary>
    public void BindDeviceSession(SC2DeviceSession session)
    {
        if (session == null)
            throw new ArgumentNullException(nameof(session));

        device_session = session;
    }

    /// <summary>
    /// Stores the whole printer info. It then fills each reader name from opt.rf1 or opt.ic1 only
    /// when the current name is null or empty, so names that are already set win; a null option
    /// becomes an empty string.
    /// </summary>
    protected void SetPrinterInfo(SC2.SmartComm2.SMART_PRINTER_INFO printerInfo)
    {
        DeviceCtx.PrinterInfo = printerInfo;
        if (string.IsNullOrEmpty(DeviceCtx.RfReader))
        {
            DeviceCtx.RfReader = printerInfo.opt.rf1 ?? string.Empty;
        }
        if (string.IsNullOrEmpty(DeviceCtx.IcReader))
        {
            DeviceCtx.IcReader = printerInfo.opt.ic1 ?? string.Empty;
        }
    }

    /// <summary>
    /// Queries into a temporary struct. Only a zero return stores the info and adopts devdesc as
    /// the description; any other return leaves the context exactly as it was.
    /// </summary>
    protected void RefreshPrinterInfo(string devdesc)
    {
        SC2.SmartComm2.SMART_PRINTER_INFO tmpPrinterInfo = new SC2.SmartComm2.SMART_PRINTER_INFO();
        if (smart.GetDeviceInfo(ref tmpPrinterInfo, devdesc) == 0)
        {
            SetPrinterInfo(tmpPrinterInfo);
            DeviceCtx.DeviceDescription = devdesc;
        }
    }

    /// <summary>
    /// Clears the card ATR kept in the session; any exception from that call is rethrown to the
    /// caller.
    /// </summary>
    public void Reinitialize()
    {
        try
        {
            device_session.ResetCardAtr();
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// The ATR is cleared whether or not the eject succeeded, so a failed eject still forgets the
    /// previous card.
    /// </summary>
    public bool CardEject()
    {
        bool ret = smart.CardEject() == 0;

        device_session.ResetCardAtr();
        return ret;
    }

    /// <summary>
    /// State is set to Closed even when the SDK close returns nonzero; the bool only reports
    /// whether the SDK close returned zero.
    /// </summary>
    public bool DCLCloseDevice()
    {
        if (!IsNetServerDisconnected())
        {
            CloseNetServer();
        }

        bool ret = smart.DCLCloseDevice() == 0;
        SetDeviceState(DeviceState.Closed);
        return ret;
    }

    /// <summary>
    /// Probes the device with GetStatus and maps the result to a state. Connection, open, interface
    /// or hardware errors call the SDK close and mark Faulted. ERR_OK changes nothing. Any other
    /// code marks Closed without calling the SDK close. An exception marks Faulted.
    /// </summary>
    public void TryCloseDeviceIfSafe()
    {
        try
        {
            uint res = 0;
            CSC2.SMSTATX2 status = new CSC2.SMSTATX2();
            res = smart.GetStatus(ref status);
            if (res == (uint) CSC2.SMART_ERROR.ERR_NOCONNECTION ||
                res == (uint) CSC2.SMART_ERROR.ERR_NOTOPENED ||
                res == (uint) CSC2.SMART_ERROR.ERR_NOINTERFACE ||
                res == (uint) CSC2.SMART_ERROR.ERR_NOHARDWARE)
            {
                smart.DCLCloseDevice();
                SetDeviceState(DeviceState.Faulted);
            }
            else if (res == (uint) CSC2.SMART_ERROR.ERR_OK)
            {

            }
            else
            {
                SetDeviceState(DeviceState.Closed);
            }
        }
        catch
        {
            SetDeviceState(DeviceState.Faulted);
        }
    }

    /// <summary>
    /// On success the bitmap holds what the SDK wrote and true is returned. On failure the console
    /// message names the page (front, back, or unknown for any other byte) followed by the numeric
    /// SDK code, and false is returned.
    /// </summary>
    public bool GetPreviewBitmap(byte page, ref Bitmap bitmap, ref string console_msg)
    {
        UInt32 res = 0;

        res = smart.GetPreviewBitmap(page, ref bitmap);
        if (res == (UInt32)CSC2.SMART_ERROR.ERR_OK)
        {
        } else {
            if (page == (byte)CSC2.SMART_PAGE.PAGE_FRONT) {
                console_msg = "smart.GetPreviewBitmap(PAGE_FRONT) failed : " + res;
            } else if (page == (byte)CSC2.SMART_PAGE.PAGE_BACK) {
                console_msg = "smart.GetPreviewBitmap(PAGE_BACK) failed : " + res;
            } else {
                console_msg = "smart.GetPreviewBitmap(UNKNOWN) failed : " + res;
            }

            return false;
        }
        return true;
    }

    /// <summary>
    /// Only the exact string "CODE128" at index 9 becomes "CODE128(B)", and it is written into the
    /// caller's array; every other type passes through unchanged. If index 9 does not exist, the
    /// indexer throws before DrawBarcode is reached.
    /// </summary>
    public uint DrawBarcodeCompat(JsonArray func_args, ref string console_msg)
    {
        string barcode_type = (string)func_args[9];
        if ("CODE128".Equals(barcode_type))
        { 
            func_args[9] = "CODE128(B)";
        }

        return DrawBarcode(func_args, ref console_msg);
    }

    /// <summary>
    /// Image data can arrive over several calls: each call adds its chunk to the client's
    /// accumulator, and while the transfer is in progress the call returns ERR_OK without drawing.
    /// The image sits at index 8 when there are more than 8 arguments, otherwise at index 7. For
    /// example, with 8 arguments the image is at index 7; a full-color value is then inserted at 7,
    /// which moves the image to index 8, so DrawImage2 always finds it there.
    /// </summary>
    public uint DrawImageCompat(JsonArray func_args, ref string console_msg, CommandContext ctx)
    {
        int pos_image_input = func_args.Count > 8 ? 8 : 7;

        string curr_imgdata = (string) func_args[pos_image_input];

        // A rejected chunk also empties the accumulator, so the next call starts a new transfer
        // from nothing.
        if (!ctx.ClientCtx.Accumulator.AddReceivedData(curr_imgdata))
        {
            console_msg = "failed : received data exceeds maximum size";
            ctx.ClientCtx.Accumulator.ResetReceivedData();
            return ERR_RECEIVED_DATA_TOO_LARGE;
        }

        // Intermediate chunks stop here with success; only the call that ends the transfer goes on
        // to draw.
        if (ctx.ClientCtx.Accumulator.IsTransferState(TransferState.IN_PROGRESS))
        {
            return (uint) CSC2.SMART_ERROR.ERR_OK;
        }

        // If the accumulator holds nothing, the current call's own chunk is used as the whole
        // image.
        string imgdata = ctx.ClientCtx.Accumulator.GetReceivedData();
        if (string.IsNullOrEmpty(imgdata))
        {
            imgdata = curr_imgdata;
        }

        // apply file path
        if (IsFilePath(imgdata))
        {
            // The path test runs before the base64 test, so input that both tests accept is drawn
            // as a file path. The accumulated data replaces the chunk in the array.
            func_args[pos_image_input] = JsonValue.Create(imgdata);

            if (pos_image_input == 7) {
                func_args.Insert(7, (byte) CSC2.SMART_RASTER_COLOR.COLOR_FULL);
            }
            return DrawImage2(func_args, ref console_msg);
        }

        // apply base64 string
        if (IsBase64(imgdata))
        {
            // Same rewrite as the path branch; only the test that recognised the input differs.
            func_args[pos_image_input] = JsonValue.Create(imgdata);

            if (pos_image_input == 7) {
                func_args.Insert(7, (byte) CSC2.SMART_RASTER_COLOR.COLOR_FULL);
            }
            return DrawImage2(func_args, ref console_msg);
        }

        // Input that neither test accepts is rejected without calling DrawImage2.
        console_msg = "failed : Can't recognize image input";
        return (UInt32)CSC2.SMART_ERROR.ERR_INVALID_ARGUMENT;
    }

    /// <summary>
    /// Appends four zero arguments to the end of the caller's array, so an array of n arguments
    /// reaches DrawLine with n + 4.
    /// </summary>
    public uint DrawLineCompat(JsonArray func_args, ref string console_msg)
    {
        func_args.Add(0);
        func_args.Add(0);
        func_args.Add(0);
        func_args.Add(0);

        return DrawLine(func_args, ref console_msg);
    }

    public uint DrawRectCompat(JsonArray func_args, ref string console_msg)
    {
        return DrawRect(func_args, ref console_msg);
    }

    public uint DrawTextCompat(JsonArray func_args, ref string console_msg)
    {
        return DrawText(func_args, ref console_msg);
    }

    /// <summary>
    /// Optional argument 0 is the connect timeout (default 1); a value that is not an integer
    /// throws on the cast. This method returns ERR_OK whatever the SDK call returns. The result is
    /// the printer list serialized as JSON, and the console shows the item names joined by ", "
    /// inside brackets.
    /// </summary>
    public uint GetDeviceList(JsonArray func_args, ref string func_result, ref string console_msg) {
        int argc = func_args.Count;

        int connect_timeout = 1;
        if (argc > 0 && func_args[0] != null) {
            connect_timeout = (int) func_args[0];
        }

        /* start call sdk function */
        SC2.CSC2.PRINTERLIST printerlist = new SC2.CSC2.PRINTERLIST();
        smart.GetDeviceList(ref printerlist, connect_timeout);

        func_result = JsonSerializer.Serialize(printerlist);
 
        console_msg = "[ " + JoinValues<SC2.CSC2.PRINTERITEM, string>(printerlist.item, dev => dev.name, ", ") + " ]";

        return (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
    }

    /// <summary>
    /// On success, builds a JSON object with head_serial and head_register. The result is that
    /// object serialized, and the console shows its values joined inside brackets. On failure only
    /// the console message is set.
    /// </summary>
    public uint GetHeadInfo(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        string szSerial = "";
        int nRegister = -1;
        resp = smart.GetHeadInfo(ref szSerial, ref nRegister);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        JsonObject head_info_json = new JsonObject {
            { "head_serial", szSerial },
            { "head_register", nRegister}
        };

        func_result = JsonSerializer.Serialize(head_info_json);
        console_msg = "[ " + JoinJsonValues(head_info_json, ", ") + " ]";
        return resp;
    }

    /// <summary>
    /// The serial text is returned as it is, both as the result and as the console message.
    /// </summary>
    public uint GetHeadSerial(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        string value = "";
        resp = smart.GetHeadSerial(ref value);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value;
        console_msg = value;

        return resp;
    }

    /// <summary>
    /// Queries twice with a 100 ms sleep after every attempt, including the last, so a call takes
    /// at least 200 ms. Only the second attempt's status counts: a first-attempt failure followed
    /// by a success returns success. The four values are whatever the second call left in them.
    /// </summary>
    public uint GetRibbonInfo(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        int type = 0;
        int max = 0;
        int remain = 0;
        int grade = 0;

        const int TRY_LIMIT = 2;
        const int TRY_DELAY_MS = 100;
        for (int i = 0; i < TRY_LIMIT; i++)
        {
            resp = smart.GetRibbonInfo(ref type, ref max, ref remain, ref grade);
            Thread.Sleep(TRY_DELAY_MS);
        }
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        JsonObject ribbon_info_json = new JsonObject
        {
            ["type"] = type,
            ["max"] = max,
            ["remain"] = remain,
            ["grade"] = grade
        };
        func_result = JsonSerializer.Serialize(ribbon_info_json);
        console_msg = "[ " + JoinJsonValues(ribbon_info_json, ", ") + " ]";

        return resp;
    }

    /// <summary>
    /// The ribbon type number is returned as its decimal text, which is also the console message.
    /// </summary>
    public uint GetRibbonType(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        int value = 0;
        resp = smart.GetRibbonType(ref value);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value.ToString();
        console_msg = func_result;
        return resp;
    }

    /// <summary>
    /// Chooses the query by the device group stored in DeviceCtx, so the result depends on an open
    /// method or GetPID having set that group. Groups 30/50, 31/51 and any unlisted group use the
    /// SDK temperature call with two values. Groups 32/52/62 and the 81 variants send a custom
    /// command and decode the raw reply, which gives different key sets.
    /// </summary>
    public uint GetTemperature(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        JsonObject temperature_json = new JsonObject();

        int nCurTemp = 0;
        int nCurTemp2 = 0;

        switch (DeviceCtx.DeviceGroup) {
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART30:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART50:
                resp = smart.GetTemperature(ref nCurTemp, ref nCurTemp2);
                if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
                    console_msg = "failed";
                    return resp;
                }
                temperature_json["thermal"] = nCurTemp;
                temperature_json["ribbon_color"] = nCurTemp2;
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART31: 
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART51: 
                resp = smart.GetTemperature(ref nCurTemp, ref nCurTemp2);
                if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
                    console_msg = "failed";
                    return resp;
                }
                temperature_json["thermal"] = nCurTemp;
                temperature_json["ribbon_color"] = nCurTemp2;
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART32:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART52:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART62:
                {
                    // The reply is read as five signed 16-bit values in the platform byte order at
                    // offsets 0, 2, 4, 6 and 8; bytes 10 to 15 of the 16-byte buffer are not read.
                    byte[] send_buffer = { (byte)SC2.SmartComm2.SMART_CMD.CMD_CUSTOM, 0x10, 0x01 };
                    byte[] recv_buffer = new byte[16];

                    resp = smart.CmdRecv(send_buffer, send_buffer.Length, ref recv_buffer);
                    if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
                        console_msg = "failed";
                        return resp;
                    }

                    temperature_json["ribbon_color"] = BitConverter.ToInt16(recv_buffer, 0);
                    temperature_json["thermal"] = BitConverter.ToInt16(recv_buffer, 2);
                    temperature_json["cpu"] = BitConverter.ToInt16(recv_buffer, 4);
                    temperature_json["submcu"] = BitConverter.ToInt16(recv_buffer, 6);
                    temperature_json["lcdm"] = BitConverter.ToInt16(recv_buffer, 8);
                }
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81H:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                {
                    // The reply is four single bytes, each stored as a number from 0 to 255.
                    byte[] send_buffer = { (byte)SC2.SmartComm2.SMART_CMD.CMD_CUSTOM, 0x10, 0x00 };
                    byte[] recv_buffer = new byte[4];

                    resp = smart.CmdRecv(send_buffer, send_buffer.Length, ref recv_buffer);
                    if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
                        console_msg = "failed";
                        return resp;
                    }

                    temperature_json["ribbon_color"] = recv_buffer[0];
                    temperature_json["thermal"] = recv_buffer[1];
                    temperature_json["retransfer"] = recv_buffer[2];
                    temperature_json["bending"] = recv_buffer[3];
                }
                break;
            default:
                resp = smart.GetTemperature(ref nCurTemp, ref nCurTemp2);
                if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
                    console_msg = "failed";
                    return resp;
                }
                temperature_json["thermal"] = nCurTemp;
                temperature_json["ribbon_color"] = nCurTemp2;
                break;
        }

        // The result is serialized before ribbon_color is removed, so the result keeps that key
        // and only the console text leaves it out. Moving the Remove above this line would drop it
        // from the result as well.
        func_result = JsonSerializer.Serialize(temperature_json);

        temperature_json.Remove("ribbon_color");

        // Unlike the other getters, this console text has no surrounding brackets.
        console_msg = JoinJsonValues(temperature_json, ", ");

        return resp;
    }

    /// <summary>
    /// On success the serial text is both the result and the console message.
    /// </summary>
    public uint GetSerial(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        string value = "";
        resp = smart.GetSerial(ref value);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value;
        console_msg = func_result;

        return resp;
    }

    /// <summary>
    /// Argument 0, when present, replaces the default main-firmware flags entirely rather than
    /// adding to them.
    /// </summary>
    public uint GetVersion(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        int flags = SC2.SmartComm2.DEVICE_GETFW_MAINFW;
        if (argc > 0 && func_args[0] != null) {
            flags = (int)func_args[0];
        }

        string value = "";
        resp = smart.GetVersion(ref value, flags);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value;
        console_msg = func_result;

        return resp;
    }

    /// <summary>
    /// The SF version bit is ORed onto whatever flags were given, so it is requested even when the
    /// caller's flags leave it out.
    /// </summary>
    public uint GetFlipperVersion(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        int flags = SC2.SmartComm2.DEVICE_GETFW_MAINFW;
        if (argc > 0 && func_args[0] != null) {
            flags = (int)func_args[0];
        }
        flags = flags | SC2.SmartComm2.DEVICE_GETFW_SF_VERSION;

        string value = "";
        resp = smart.GetVersion(ref value, flags);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value;
        console_msg = func_result;

        return resp;
    }

    /// <summary>
    /// Same argument handling as GetVersion, but the value comes from the SDK's GetLamiVersion
    /// call.
    /// </summary>
    public uint GetLamiVersion(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        string value = "";
        int flags = SC2.SmartComm2.DEVICE_GETFW_MAINFW;
        if (argc > 0 && func_args[0] != null) {
            flags = (int)func_args[0];
        }

        resp = smart.GetLamiVersion(ref value, flags);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = value;
        console_msg = func_result;

        return resp;
    }

    /// <summary>
    /// Argument 0 selects the device type (default VR_DEV_ALL). Status and result are shown as
    /// uppercase hex with at least two digits, separated by a space: status 10 and result 0 give
    /// "0A 00", and a negative value prints as eight hex digits.
    /// </summary>
    public uint GetVRInfo(JsonArray func_args, ref string func_result, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        int device_type = SC2.SmartComm2.VR_DEV_ALL;
        if (argc > 0 && func_args[0] != null) {
            device_type = (int)func_args[0];
        }

        int status = 0;
        int result = 0;
        resp = smart.GetVRInfo(device_type, ref status, ref result);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        func_result = String.Format("{0:X2}", status);
        func_result += " ";
        func_result += String.Format("{0:X2}", result);
        console_msg = func_result;

        return resp;
    }

    /// <summary>
    /// The SDK status is passed through unchanged; the console message is set only on failure.
    /// </summary>
    public uint ToggleTestMode(JsonArray func_args, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        resp = smart.ToggleTestMode();
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        return resp;
    }

    /// <summary>
    /// Takes up to six optional positional arguments with defaults, and the range checks run after
    /// the defaults are filled in (700, 4000, 300 and 0 all pass). Inclusive ranges: data 1 and
    /// data 2 from 0 to 8000, data 3 from 0 to 300, data 4 from 0 to 16000. The first check that
    /// fails returns ERR_INVALID_ARGUMENT without calling the SDK. The test id and operation are
    /// not range-checked.
    /// </summary>
    public uint ToggleRunTest(JsonArray func_args, ref string console_msg) {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        int test_id = (int)SC2.SmartComm2.ST_LASER_OUTPUT;
        int test_op = (int)SC2.SmartComm2.ST_OP_START;
        int test_data_1 = 700;
        int test_data_2 = 4000;
        int test_data_3 = 300;
        int test_data_4 = 0;

        if (argc > 0 && func_args[0] != null) {
            test_id = (int)func_args[0];
        }
        if (argc > 1 && func_args[1] != null) {
            test_op = (int)func_args[1];
        }
        if (argc > 2 && func_args[2] != null) {
            test_data_1 = (int)func_args[2];
        }
        if (argc > 3 && func_args[3] != null) {
            test_data_2 = (int)func_args[3];
        }
        if (argc > 4 && func_args[4] != null) {
            test_data_3 = (int)func_args[4];
        }
        if (argc > 5 && func_args[5] != null) {
            test_data_4 = (int)func_args[5];
        }

        if (test_data_1 < 0 || test_data_1 > 8000) {
            console_msg = "failed : value is out of range (0 ~ 8000)";
            return (uint)SC2.CSC2.SMART_ERROR.ERR_INVALID_ARGUMENT;
        }
        if (test_data_2 < 0 || test_data_2 > 8000) {
            console_msg = "failed : value is out of range (0 ~ 8000)";
            return (uint)SC2.CSC2.SMART_ERROR.ERR_INVALID_ARGUMENT;
        }
        if (test_data_3 < 0 || test_data_3 > 300) {
            console_msg = "failed : value is out of range (0 ~ 300)";
            return (uint)SC2.CSC2.SMART_ERROR.ERR_INVALID_ARGUMENT;
        }
        if (test_data_4 < 0 || test_data_4 > 16000) {
            console_msg = "failed : value is out of range (0 ~ 16000)";
            return (uint)SC2.CSC2.SMART_ERROR.ERR_INVALID_ARGUMENT;
        }

        resp = smart.ToggleRunTest(test_id, test_op, test_data_1, test_data_2, test_data_3, test_data_4);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK) {
            console_msg = "failed";
            return resp;
        }

        return resp;
    }

    /// <summary>
    /// The port arrives as text (default "11120") and is parsed as a ushort. Text that is not a
    /// number, or one out of range such as "70000", leaves port at 0, and 0 is still passed to the
    /// SDK. An open device is closed first, and the close's status is overwritten by the login
    /// result.
    /// </summary>
    public uint CloudLogin(JsonArray func_args, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        string cloud_server = "";
        string cloud_port = "11120";
        string cloud_userid = "";
        string cloud_userpass = "";
        if (argc > 0 && func_args[0] != null)
        {
            cloud_server = (string)func_args[0];
        }
        if (argc > 1 && func_args[1] != null)
        {
            cloud_port = (string)func_args[1];
        }
        if (argc > 2 && func_args[2] != null)
        {
            cloud_userid = (string)func_args[2];
        }
        if (argc > 3 && func_args[3] != null)
        {
            cloud_userpass = (string)func_args[3];
        }

        ushort port;
        UInt16.TryParse(cloud_port, out port);

        if (IsDeviceOpened())
        {
            if (!IsNetServerDisconnected())
            {
                CloseNetServer();
            }

            resp = smart.DCLCloseDevice();
            SetDeviceState(DeviceState.Closed);
        }

        resp = smart.CloudLogin(cloud_server, port, cloud_userid, cloud_userpass);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK)
        {
            console_msg = "failed";
            return resp;
        }

        return resp;
    }

    /// <summary>
    /// Closes any open device the same way CloudLogin does; only the logout status is returned.
    /// </summary>
    public uint CloudLogout(JsonArray func_args, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        if (IsDeviceOpened())
        {
            if (!IsNetServerDisconnected())
            {
                CloseNetServer();
            }

            resp = smart.DCLCloseDevice();
            SetDeviceState(DeviceState.Closed);
        }

        resp = smart.CloudLogout();
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK)
        {
            console_msg = "failed";
            return resp;
        }

        return resp;
    }

    /// <summary>
    /// Uses the stored description for the query, then updates Pid and DeviceGroup, which
    /// GetTemperature switches on later. The console message is left untouched on success.
    /// </summary>
    public uint GetPID(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;

        /* No details parameter */
        SC2.CSC2.PRINTERINFO printerInfo = new SC2.CSC2.PRINTERINFO();
        // A failed query stores nothing in the context.
        resp = smart.GetDeviceInfo(ref printerInfo, DeviceCtx.DeviceDescription);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK)
        {
            console_msg = "failed";
            return resp;
        }
        int pid_val = printerInfo.std.pid;
        DeviceCtx.Pid = pid_val;
        DeviceCtx.DeviceGroup = smart.GetDeviceGroup(pid_val);

        func_result = pid_val.ToString();

        return resp;
    }

    /// <summary>
    /// Defaults are device "SMART-81", connection 2 and timeout 1. The order is: close any open
    /// device, reset the context, resolve the target, open by the resolved description, then read
    /// device info again to set the pid, group and connection type, and finally mark the state
    /// Opened.
    /// </summary>
    public uint DCLOpenDevice(JsonArray func_args, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        string target_device = "SMART-81";
        int target_con = 2;
        int connect_timeout = 1;  // Connect Timeout

        if (argc > 0 && func_args[0] != null)
        {
            target_device = (string)func_args[0];
        }
        if (argc > 1 && func_args[1] != null)
        {
            target_con = (int)func_args[1];
        }
        if (argc > 2 && func_args[2] != null)
        {
            connect_timeout = (int)func_args[2];
        }

        /* channel close before open device */
        resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        if (IsDeviceOpened())
        {
            if (!IsNetServerDisconnected())
            {
                CloseNetServer();
            }

            resp = smart.DCLCloseDevice();
            SetDeviceState(DeviceState.Closed);
        }

        // Runs after any close, so the context is reset before the new target's values are written
        // into it.
        DeviceCtx.Reset();

        SC2.CSC2.PRINTERITEM printerItem;
        // GetTargetDevice gives no status here; the description and pid come from whatever
        // printerItem it produced. The console message it may set is overwritten later on every
        // path.
        GetTargetDevice(target_device, connect_timeout, out printerItem, ref console_msg);
        DeviceCtx.DeviceDescription = printerItem.desc;
        DeviceCtx.Pid = printerItem.pid;
        DeviceCtx.DeviceGroup = smart.GetDeviceGroup(printerItem.pid);

        /* start call sdk function */
        resp = smart.DCLOpenDevice(DeviceCtx.DeviceDescription, target_con);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK)
        {
            console_msg = "failed";
            return resp;
        }

        SC2.CSC2.PRINTERINFO printerInfo = new SC2.CSC2.PRINTERINFO();
        // This query's status is not checked. RefreshPrinterInfo then queries again and stores the
        // printer info and description only if that second query succeeds.
        smart.GetDeviceInfo(ref printerInfo, DeviceCtx.DeviceDescription);

        RefreshPrinterInfo(DeviceCtx.DeviceDescription);
        DeviceCtx.Pid = printerInfo.std.pid;
        DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);

        ConnectOption opt = ConnectOption.NONE;

        // A USB device with a bridge maps to USBNET, plain USB to USB, and any other interface
        // type to NET.
        if (printerInfo.std.dev_type == (int)CSC2.SMART_INTERFACE.INTERFACE_USB)
        {
            if (printerInfo.std.usb.is_bridge)
            {
                opt = ConnectOption.USBNET;
            }
            else
            {
                opt = ConnectOption.USB;
            }
        }
        else
        {
            opt = ConnectOption.NET;
        }

        DeviceCtx.ConnectionType = opt;
        SetDeviceState(DeviceState.Opened);

        // If the resolved description differs from the requested name, the console message is
        // flagged DEVICE CHANGED. This method prints the numeric connection value, where
        // OpenDevice prints the connection type name.
        if (!target_device.Equals(DeviceCtx.DeviceDescription))
        {
            console_msg = DeviceCtx.DeviceDescription + ", " + target_con + " DEVICE CHANGED! ";
        }
        else
        {
            console_msg = DeviceCtx.DeviceDescription + ", " + target_con;
        }

        return resp;
    }

    /// <summary>
    /// Follows the same sequence as DCLOpenDevice, but the default connection is 1 and the SDK's
    /// plain open takes only the description, so the connection value never reaches the SDK open.
    /// </summary>
    public uint OpenDevice(JsonArray func_args, ref string console_msg)
    {
        uint resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        int argc = func_args.Count;

        string target_device = "SMART-81";
        int target_con = 1;

        if (argc > 0 && func_args[0] != null)
        {
            target_device = (string)func_args[0];
        }
        if (argc > 1 && func_args[1] != null)
        {
            target_con = (int)func_args[1];
        }

        /* channel close before open device */
        resp = (uint)SC2.CSC2.SMART_ERROR.ERR_OK;
        if (IsDeviceOpened())
        {
            if (!IsNetServerDisconnected())
            {
                CloseNetServer();
            }

            resp = smart.DCLCloseDevice();
            SetDeviceState(DeviceState.Closed);
        }

        DeviceCtx.Reset();

        SC2.CSC2.PRINTERITEM printerItem;
        GetTargetDevice(target_device, target_con, out printerItem, ref console_msg);
        DeviceCtx.DeviceDescription = printerItem.desc;
        DeviceCtx.Pid = printerItem.pid;
        DeviceCtx.DeviceGroup = smart.GetDeviceGroup(printerItem.pid);

        /* start call sdk function */
        resp = smart.OpenDevice(DeviceCtx.DeviceDescription);
        if (resp != (uint)SC2.CSC2.SMART_ERROR.ERR_OK)
        {
            console_msg = "failed";
            return resp;
        }

        SC2.CSC2.PRINTERINFO printerInfo = new SC2.CSC2.PRINTERINFO();
        smart.GetDeviceInfo(ref printerInfo, DeviceCtx.DeviceDescription);

        RefreshPrinterInfo(DeviceCtx.DeviceDescription);
        DeviceCtx.Pid = printerInfo.std.pid;
        DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);

        ConnectOption opt = ConnectOption.NONE;
        string optString = "";

        if (printerInfo.std.dev_type == (int)CSC2.SMART_INTERFACE.INTERFACE_USB)
        {
            if (printerInfo.std.usb.is_bridge)
            {
                opt = ConnectOption.USBNET;
                optString = "USBNET";
            }
            else
            {
                opt = ConnectOption.USB;
                optString = "USB";
            }
        }
        else
        {
            opt = ConnectOption.NET;
            optString = "NET";
        }

        DeviceCtx.ConnectionType = opt;
        SetDeviceState(DeviceState.Opened);

        if (!target_device.Equals(DeviceCtx.DeviceDescription))
        {
            console_msg = DeviceCtx.DeviceDescription + ", " + optString + " DEVICE CHANGED! ";
        }
        else
        {
            console_msg = DeviceCtx.DeviceDescription + ", " + optString;
        }

        return resp;
    }

    /// <summary>
    /// The state becomes Closed even when the SDK close fails; an empty console message means
    /// success, and any nonzero status gives "failed".
    /// </summary>
    public uint DCLCloseDevice(JsonArray func_args, ref string console_msg)
    {
        if (!IsNetServerDisconnected())
        {
            CloseNetServer();
        }

        /* start call sdk function */
        uint resp = smart.DCLCloseDevice();
        console_msg = resp == (uint)CSC2.SMART_ERROR.ERR_OK ? "" : "failed";
        SetDeviceState(DeviceState.Closed);
        return resp;
    }

    /// <summary>
    /// Same flow as the DCL close, but it calls the SDK's plain CloseDevice.
    /// </summary>
    public uint CloseDevice(JsonArray func_args, ref string console_msg)
    {
        if (!IsNetServerDisconnected())
        {
            CloseNetServer();
        }

        /* start call sdk function */
        uint resp = smart.CloseDevice();
        console_msg = resp == (uint)CSC2.SMART_ERROR.ERR_OK ? "" : "failed";
        SetDeviceState(DeviceState.Closed);
        return resp;
    }

    /// <summary>
    /// Calls only the SDK and leaves the device state and the network server as they are.
    /// </summary>
    public uint CloseDocument(JsonArray func_args, ref string console_msg)
    {
        /* start call sdk function */
        uint resp = smart.CloseDocument();
        console_msg = resp == (uint)CSC2.SMART_ERROR.ERR_OK ? "" : "failed";
        return resp;
    }

    /// <summary>
    /// The SDK status is passed through unchanged; an empty console message means success.
    /// </summary>
    public uint SBSStart(JsonArray func_args, ref string console_msg)
    {
        /* start call sdk function */
        uint resp = smart.SBSStart();
        console_msg = resp == (uint)CSC2.SMART_ERROR.ERR_OK ? "" : "failed";
        return resp;
    }

    /// <summary>
    /// Mirrors SBSStart, with the same status and message handling.
    /// </summary>
    public uint SBSEnd(JsonArray func_args, ref string console_msg)
    {
        /* start call sdk function */
        uint resp = smart.SBSEnd();
        console_msg = resp == (uint)CSC2.SMART_ERROR.ERR_OK ? "" : "failed";
        return resp;
    }
}

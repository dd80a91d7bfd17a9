/*
 * Exposes device operations on the shared `smart` object as handlers that take positional JSON
 * arguments. Each handler reads `func_args` by index and keeps a built-in default when an entry is
 * absent or JSON null, then makes one or a few `smart` calls. It returns the raw result code,
 * where 0 means success, and reports progress in `console_msg`. Read handlers also fill
 * `func_result`. The issue-count and device-parameter setters write the data, read it back and
 * compare, so a write the device silently drops still fails. `RFTransmit` needs a specific call
 * order: clear status, check the connection, check the card type, authenticate, then transmit.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using SC2;
using static SC2.SmartComm2;
using static SC2.CSC2;

namespace TelriRio;

public abstract partial class SC2CoreService
{
    /// <summary>
    /// Both arguments are optional: a missing or null entry keeps key 14 and value 0. An entry that
    /// is not a JSON number makes the explicit cast throw rather than fall back.
    /// </summary>
    public uint SetConfig(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int key = 14;
        int value = 0;
        if (func_args_count > 0 && func_args[0] != null) { key = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { value = (int)func_args[1]!; }

        res = smart.SetConfig(key, value);
        // `console_msg` is written only on failure, so on success it keeps whatever the caller
        // passed in.
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Applies printer settings only to the GROUP_SMART50 group or to GROUP_NOT_CONNECT. Any other
    /// group is rejected with ERR_INVALID_PARAM before anything is read or written.
    /// </summary>
    public uint SetPrinterSettings50(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        // An empty argument list is rejected. A list whose first entry is JSON null passes this
        // check and continues with an empty JsonObject instead.
        if (func_args_count < 1)
        {
            console_msg = "failed : devmode is required";
            return (uint)ERROR_CODE.ERR_INVALID_PARAM;
        }
        var joDevMode = new JsonObject();
        // The cast requires a JSON object. An array or number here throws instead of falling back
        // to the empty object.
        if (func_args_count > 0 && func_args[0] != null) { joDevMode = (JsonObject)func_args[0]!; }

        bool isFlippable = false;
        // The value written into `isFlippable` is not read afterwards. Only the call's result code
        // decides whether the settings step runs, and a failure skips straight to the "set failed"
        // exit.
        res = smart.IsFlippable(ref isFlippable);
        if (res == 0)
        {
            if (DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART50 || DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_NOT_CONNECT)
            {
                // Read-modify-write: the current devmode is fetched first, so fields that
                // `SetDevmode50` leaves untouched go back to the device unchanged.
                SMART50_DEVMODE current_devmode = new SMART50_DEVMODE();
                res = smart.GetPrinterSettings(ref current_devmode);
                if (res == 0)
                {
                    SetDevmode50(joDevMode, ref current_devmode);
                    res = smart.SetPrinterSettings(current_devmode);
                    // The print side from the merged devmode is cached in the shared DeviceCtx so
                    // other handlers can read it without querying the device.
                    DeviceCtx.PrintSide = current_devmode.oemdev.dwDocPrintSide;
                }
                if (res != 0) { console_msg = "failed"; }
            }
            else
            {
                console_msg = "failed : this is for 50 device only";
                return (uint)ERROR_CODE.ERR_INVALID_PARAM;
            }
        }

        // Any nonzero code reaching here replaces an earlier "failed" with "set failed". That
        // includes a failure from `IsFlippable`, `GetPrinterSettings` or `SetPrinterSettings`.
        if (res != 0)
        {
            console_msg = "set failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Sends a command APDU to a contact slot through `ExecuteWithDevFallback` and returns the
    /// response as space-separated hex. The slot defaults to CONTACT_1, and the command defaults to
    /// an empty byte list.
    /// </summary>
    public uint ICTransmit(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int SlotNo = (int)CSC2.SMART_SCSLOTNO.CONTACT_1;
        JsonArray jsCmd = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { SlotNo = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsCmd = (JsonArray)func_args[1]!; }
        // Each element of the JSON array must convert to a byte (0–255). A larger value or a
        // non-number makes the conversion throw.
        byte[] btCmdArray = jsCmd.GetValues<byte>().ToArray();
        // Starts as a one-byte placeholder passed by ref. The transmit call supplies the actual
        // data, and `iRecvLen` says how many bytes of it are valid.
        byte[] btRecvDataArray = new byte[1];
        int iRecvLen = 0;

        console_msg += string.Format("        APDU : {0} ... ", Bin2Str(btCmdArray));

        (_, res) = ExecuteWithDevFallback(SlotNo, x =>
            smart.ICTransmit(x, btCmdArray, btCmdArray.Length, ref btRecvDataArray, ref iRecvLen));
        // Only the tuple's second item, the result code, is kept. The first item from
        // `ExecuteWithDevFallback` is discarded.
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("Failed 0x{0:X8}\n", res);
        }

        string resultResponse = "";
        if (res == 0)
        {
            // Only the first `iRecvLen` bytes are formatted. For example, bytes {0x90, 0x00} with
            // iRecvLen 2 give "90 00 ", with a trailing space.
            for (int i = 0; i < iRecvLen; i++) { resultResponse += string.Format("{0:X02} ", btRecvDataArray[i]); }
            console_msg += string.Format("        Receive : {0}\n", resultResponse);
        }
        else
        {
            // On failure the whole log, including the APDU line, is replaced by "failed", and
            // `func_result` is set to the empty string.
            console_msg = "failed";
        }

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Sends an APDU to the contactless slot. The device status is cleared first, and the RF
    /// connection is checked on the GROUP_SMART81 and GROUP_SMART81PLUS groups. Then the card type
    /// is checked, and for read or write commands key authentication runs before the command
    /// itself.
    /// </summary>
    public uint RFTransmit(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int SlotNo = (int)CSC2.SMART_RFSLOTNO.CONTACTLESS;
        JsonArray jsCmd = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { SlotNo = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsCmd = (JsonArray)func_args[1]!; }
        byte[] btCmdArray = jsCmd.GetValues<byte>().ToArray();
        byte[] btRecvDataArray = new byte[1];

        // Clearing status must succeed before anything else. A failure here returns at once with
        // nothing sent to the card.
        res = smart.ClearStatus();
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        if (DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART81 || DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS)
        {
            // `GetStatus()` must return a `ulong[]` for these groups, or the cast throws. The test
            // looks at bit 32 of the first word, and when it is clear the method returns
            // SM_F_RFCONNECT without touching `console_msg`.
            ulong[] status81 = (ulong[])GetStatus();
            if ((status81[0] & 0x00000001_00000000) == 0)
            {
                return RFError.SM_F_RFCONNECT;
            }
        }

        // A missing or short ATR, or an empty reader name, is only noted in the log. The transmit
        // still goes ahead, just without the `CheckCardType` call.
        if (device_session.CardAtr == null || device_session.CardAtr.Length < 2)
        {
            console_msg += " ATR is too short ";
        }
        else if (string.IsNullOrEmpty(DeviceCtx.RfReader))
        {
            console_msg += " Can't find RFReader name ";
        }
        else
        {

            CheckCardType(device_session.CardAtr, DeviceCtx.RfReader);
        }

        if (IsRFReadOrWrite(btCmdArray))
        {
            // A command starting FF B0 authenticates with slot byte 0x02; every other read or
            // write command uses 0x00. Because bytes 0, 1 and 3 are indexed, this branch relies on
            // the command having at least four bytes.
            byte bySlotNo = (btCmdArray[0] == 0xFF && btCmdArray[1] == 0xB0)
                ? (byte)0x02 : (byte)0x00;

            (_, res) = ExecuteWithDevFallback(SlotNo,
                x => RFKeyAuthProcess(x, bySlotNo, btCmdArray[3]));
            // A failed authentication returns before the transmit, so the command itself is never
            // sent.
            if (res != 0)
            {
                console_msg = "r/w before auth failed";
                return res;
            }
        }

        console_msg += string.Format("        APDU : {0} ... ", Bin2Str(btCmdArray));

        (_, res) = ExecuteWithDevFallback(SlotNo,
            x => smart.RFTransmit(x, btCmdArray, ref btRecvDataArray));
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("Failed 0x{0:X8}\n", res);
        }

        string resultResponse = "";
        if (res == 0)
        {
            // The final two received bytes are left out of `func_result`. For example, {0x01,
            // 0x02, 0x90, 0x00} yields "01 02 ". With fewer than two bytes the loop body never
            // runs, and the result is "".
            for (int i = 0; i < btRecvDataArray.Length - 2; i++) { resultResponse += string.Format("{0:X02} ", btRecvDataArray[i]); }
            console_msg += string.Format("        Receive : {0}\n", resultResponse);
        }
        else
        {
            console_msg = "failed";
        }

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Forwards slot, LED control and delay values straight to `smart.RFControl`. The defaults are
    /// the contactless slot, 10 and 1, and no range checking is done here.
    /// </summary>
    public uint RFControl(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int SlotNo = (int)CSC2.SMART_RFSLOTNO.CONTACTLESS;
        int LedControl = 10;
        int DelayTime = 1;
        if (func_args_count > 0 && func_args[0] != null) { SlotNo = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { LedControl = (int)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { DelayTime = (int)func_args[2]!; }

        res = smart.RFControl(SlotNo, LedControl, DelayTime);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Sends a raw command and hex-dumps a receive buffer of `recvlen_in` bytes. The buffer size
    /// defaults to 0x80, which is 128.
    /// </summary>
    public uint CmdRecv(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        JsonArray jsCmd = new JsonArray();
        int recvlen_in = 0x80;
        if (func_args_count > 0 && func_args[0] != null) { jsCmd = (JsonArray)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { recvlen_in = (int)func_args[1]!; }

        byte[] btCmdArray = jsCmd.GetValues<byte>().ToArray();
        // The command bytes are appended to the log before the call and without a label, so the
        // log shows what was sent even when the call fails.
        for (int i = 0; i < btCmdArray.Length; i++) { console_msg += string.Format("{0:X02} ", btCmdArray[i]); }
        int iCmdLen = btCmdArray.Length;
        // A negative `recvlen_in` makes this allocation throw OverflowException before the device
        // is contacted.
        byte[] btRcvData = new byte[recvlen_in];

        res = smart.CmdRecv(btCmdArray, iCmdLen, ref btRcvData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        // The whole buffer is formatted, not just the bytes the device filled. No received length
        // comes back from `CmdRecv`, so unused bytes show as whatever the buffer still holds.
        for (int i = 0; i < btRcvData.Length; i++) { resultResponse += string.Format("{0:X02} ", btRcvData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Reads the user issue count into a fixed 1024-byte buffer. All 1024 bytes are reported, as
    /// hex in the log and as a JSON number array in `func_result`.
    /// </summary>
    public uint GetUserIssueCount(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        byte[] bData = new byte[1024];

        res = smart.GetUserIssueCount(ref bData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < bData.Length; i++) { resultResponse += string.Format("{0:X02} ", bData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        // Each byte is projected to int because JsonSerializer writes a byte[] as a base64 string.
        // For example, bytes {0x0A, 0xFF} become "[10,255]" rather than base64 text.
        func_result = JsonSerializer.Serialize(bData.Select(b => (int)b));

        return res;
    }

    /// <summary>
    /// Writes user issue-count bytes, keyed by the string argument, then reads them back to confirm
    /// the device kept them. A mismatch returns SM_F_FAILEDTOSET even though the write call itself
    /// reported success.
    /// </summary>
    public uint SetUserIssueCount(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        string strData = "";
        JsonArray jsData = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { strData = (string)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsData = (JsonArray)func_args[1]!; }
        byte[] pData = jsData.GetValues<byte>().ToArray();

        for (int i = 0; i < pData.Length; i++) { console_msg += string.Format("{0:X02} ", pData[i]); }

        res = smart.SetUserIssueCount(strData, pData);
        if (res == 0)
        {
            // The read-back buffer is sized to the written data so that `SequenceEqual` compares
            // arrays of equal length. With no data bytes, both arrays are empty and the check
            // passes.
            byte[] pData_after = new byte[pData.Length];
            console_msg += "OK\n";
            res = smart.GetUserIssueCount(ref pData_after);
            if (res != 0)
            {
                console_msg += string.Format("failed 0x{0:X8}\n", res);
                return res;
            }

            if (!pData.SequenceEqual(pData_after))
            {
                console_msg += "failed : SetUserIssueCount is not applied\n";
                return AdditionalError.SM_F_FAILEDTOSET;
            }
            // On success "OK" is logged twice: once after the write and once after the read-back
            // matches.
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        return res;
    }

    /// <summary>
    /// Reads device parameters into a fixed 1024-byte buffer. Unlike the issue-count getters,
    /// `func_result` here is the same space-separated hex string written to the log, not a JSON
    /// array.
    /// </summary>
    public uint GetDevParam(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        byte[] bData = new byte[1024];

        res = smart.GetDevParam(ref bData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < bData.Length; i++) { resultResponse += string.Format("{0:X02} ", bData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Writes device parameters, then verifies them through `GetDevParam`. "OK" is logged only
    /// once, after the read-back comparison succeeds.
    /// </summary>
    public uint SetDevParam(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        string strData = "";
        JsonArray jsData = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { strData = (string)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsData = (JsonArray)func_args[1]!; }
        byte[] pData = jsData.GetValues<byte>().ToArray();

        for (int i = 0; i < pData.Length; i++) { console_msg += string.Format("{0:X02} ", pData[i]); }

        res = smart.SetDevParam(strData, pData);
        if (res == 0)
        {
            byte[] pData_after = new byte[pData.Length];
            res = smart.GetDevParam(ref pData_after);
            if (res != 0)
            {
                console_msg += string.Format("failed 0x{0:X8}\n", res);
                return res;
            }

            // `SequenceEqual` compares byte by byte, so any single changed byte fails the check
            // with SM_F_FAILEDTOSET.
            if (!pData.SequenceEqual(pData_after))
            {
                console_msg += "failed : SetDevParam is not applied\n";
                return AdditionalError.SM_F_FAILEDTOSET;
            }
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        return res;
    }

    /// <summary>
    /// Reads the extended device parameters into 1024 bytes and returns them as hex text. The
    /// structure matches `GetDevParam` but uses the extended accessor.
    /// </summary>
    public uint GetDevExParam(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        byte[] bData = new byte[1024];

        res = smart.GetDevExParam(ref bData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < bData.Length; i++) { resultResponse += string.Format("{0:X02} ", bData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Writes extended device parameters and confirms them with `GetDevExParam` into a buffer of
    /// the same length. The mismatch and failure exits are the same as in `SetDevParam`.
    /// </summary>
    public uint SetDevExParam(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        string strData = "";
        JsonArray jsData = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { strData = (string)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsData = (JsonArray)func_args[1]!; }
        byte[] pData = jsData.GetValues<byte>().ToArray();

        for (int i = 0; i < pData.Length; i++) { console_msg += string.Format("{0:X02} ", pData[i]); }

        res = smart.SetDevExParam(strData, pData);
        if (res == 0)
        {
            byte[] pData_after = new byte[pData.Length];
            res = smart.GetDevExParam(ref pData_after);
            if (res != 0)
            {
                console_msg += string.Format("failed 0x{0:X8}\n", res);
                return res;
            }

            if (!pData.SequenceEqual(pData_after))
            {
                console_msg += "failed : SetDevExParam is not applied\n";
                return AdditionalError.SM_F_FAILEDTOSET;
            }
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        return res;
    }

    /// <summary>
    /// Reads `iSizeVar * 4` bytes of a typed parameter area starting at `iStartPos`. With the
    /// default size of 32 the buffer is 128 bytes, and a negative size throws on allocation.
    /// </summary>
    public uint GetDevParam2(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int iDataType = (int)CSC2.SMART_DATA_TYPE.SMART_DATA_TYPE_USER;
        string strData = "";
        int iStartPos = 0;
        int iSizeVar = 32;
        if (func_args_count > 0 && func_args[0] != null) { iDataType = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { strData = (string)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { iStartPos = (int)func_args[2]!; }
        if (func_args_count > 3 && func_args[3] != null) { iSizeVar = (int)func_args[3]!; }
        byte[] pData = new byte[iSizeVar * 4];

        // The data type, string argument and start position go to the device unchanged. The
        // buffer's length is the only size information passed.
        res = smart.GetDevParam2(iDataType, strData, iStartPos, ref pData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < pData.Length; i++) { resultResponse += string.Format("{0:X02} ", pData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Writes bytes to a typed parameter area at a start position. It then reads the same type,
    /// string and position back with a buffer of the written length, and compares the two.
    /// </summary>
    public uint SetDevParam2(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int iDataType = (int)CSC2.SMART_DATA_TYPE.SMART_DATA_TYPE_USER;
        string strData = "";
        int iStartPos = 0;
        JsonArray jsData = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { iDataType = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { strData = (string)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { iStartPos = (int)func_args[2]!; }
        if (func_args_count > 3 && func_args[3] != null) { jsData = (JsonArray)func_args[3]!; }
        byte[] pData = jsData.GetValues<byte>().ToArray();

        for (int i = 0; i < pData.Length; i++) { console_msg += string.Format("{0:X02} ", pData[i]); }

        res = smart.SetDevParam2(iDataType, strData, iStartPos, pData);
        if (res == 0)
        {
            byte[] pData_after = new byte[pData.Length];
            console_msg += "OK\n";
            // The read-back uses the identical type, string and offset, so the comparison checks
            // exactly the range just written.
            res = smart.GetDevParam2(iDataType, strData, iStartPos, ref pData_after);
            if (res != 0)
            {
                console_msg += string.Format("failed 0x{0:X8}\n", res);
                return res;
            }

            if (!pData.SequenceEqual(pData_after))
            {
                console_msg += "failed : SetDevParam2 is not applied\n";
                return AdditionalError.SM_F_FAILEDTOSET;
            }
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        return res;
    }

    /// <summary>
    /// Reads a typed parameter area like `GetDevParam2`, but passes a numeric key parsed from a hex
    /// string instead of a string argument.
    /// </summary>
    public uint GetDevParamSec(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int iDataType = (int)CSC2.SMART_DATA_TYPE.SMART_DATA_TYPE_USER;

        string strSkey = "0x" + "1234567890123456";

        int iStartPos = 0;
        int iSizeVar = 32;
        if (func_args_count > 0 && func_args[0] != null) { iDataType = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { strSkey = (string)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { iStartPos = (int)func_args[2]!; }
        if (func_args_count > 3 && func_args[3] != null) { iSizeVar = (int)func_args[3]!; }

        // The prefix is stripped case-insensitively, so "0x" and "0X" are both accepted. A key
        // without a prefix is parsed as is.
        if (strSkey.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            strSkey = strSkey.Substring(2);
        }

        // The rest of the string is parsed as base-16. For example, "0x1A2B" gives 6699. Non-hex
        // characters, or more than 16 digits, make the conversion throw before any device call.
        long sKey = Convert.ToInt64(strSkey, 16);
        byte[] pData = new byte[iSizeVar * 4];

        res = smart.GetDevParamSec(iDataType, sKey, iStartPos, ref pData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < pData.Length; i++) { resultResponse += string.Format("{0:X02} ", pData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = resultResponse;

        return res;
    }

    /// <summary>
    /// Reads the factory issue count into 1024 bytes. As with the user count, the log gets hex and
    /// `func_result` gets a JSON array of ints.
    /// </summary>
    public uint GetFactIssueCount(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        byte[] bData = new byte[1024];

        res = smart.GetFactIssueCount(ref bData);
        if (res == 0)
        {
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        string resultResponse = "";
        for (int i = 0; i < bData.Length; i++) { resultResponse += string.Format("{0:X02} ", bData[i]); }
        console_msg += string.Format("        Receive : {0}\n", resultResponse);

        func_result = JsonSerializer.Serialize(bData.Select(b => (int)b));

        return res;
    }

    /// <summary>
    /// Writes factory issue-count bytes, then verifies them with `GetFactIssueCount` into a buffer
    /// of the written length. A difference returns SM_F_FAILEDTOSET.
    /// </summary>
    public uint SetFactIssueCount(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        string strData = "";
        JsonArray jsData = new JsonArray();
        if (func_args_count > 0 && func_args[0] != null) { strData = (string)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { jsData = (JsonArray)func_args[1]!; }
        byte[] pData = jsData.GetValues<byte>().ToArray();

        for (int i = 0; i < pData.Length; i++) { console_msg += string.Format("{0:X02} ", pData[i]); }

        res = smart.SetFactIssueCount(strData, pData);
        if (res == 0)
        {
            byte[] pData_after = new byte[pData.Length];
            console_msg += "OK\n";
            res = smart.GetFactIssueCount(ref pData_after);
            if (res != 0)
            {
                console_msg += string.Format("failed 0x{0:X8}\n", res);
                return res;
            }

            if (!pData.SequenceEqual(pData_after))
            {
                console_msg += "failed : SetFactIssueCount is not applied\n";
                return AdditionalError.SM_F_FAILEDTOSET;
            }
            console_msg += "OK\n";
        }
        else
        {
            console_msg += string.Format("failed 0x{0:X8}\n", res);
            return res;
        }

        return res;
    }

    /// <summary>
    /// Ignores its arguments and calls `smart.Flip()`. Only a failure changes `console_msg`.
    /// </summary>
    public uint Rotate(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;

        res = smart.Flip();
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Passes a flip flag, defaulting to 1, to `smart.Rotate180`. Other values go through
    /// unchecked.
    /// </summary>
    public uint Rotate180(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        int iFlipFlag = 1;
        if (func_args_count > 0 && func_args[0] != null) { iFlipFlag = (int)func_args[0]!; }

        res = smart.Rotate180(iFlipFlag);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Exposes the same `ClearStatus` call that `RFTransmit` makes before every contactless
    /// transmit.
    /// </summary>
    public uint ClearStatus(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;

        res = smart.ClearStatus();
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Builds a fixed 17-entry settings array for `smart.MagConfig`. Argument index i overrides
    /// entry i, so a caller can pass a prefix, or JSON null to keep a default. For example, [null,
    /// 1] changes only the second entry.
    /// </summary>
    public uint MagConfig(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;

        int Track1 = 1;
        int Track2 = 0;
        int Track3 = 0;
        int Track1Hico = 0;
        int Track2Hico = 210;
        int Track3Hico = 0;
        int Track1read = 0;
        int Track2read = 1;
        int Track3read = 75;
        int Track1write = 0;
        int Track1writeCoercivity = 0;
        int Track2write = 2;
        int Track2writeCoercivity = 210;
        int Track3write = 0;
        int Track3writeCoercivity = 0;
        int TrackJIS1 = 3;
        int TrackJIS2 = 210;
        if (func_args_count > 0 && func_args[0] != null) { Track1 = (int)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { Track2 = (int)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { Track3 = (int)func_args[2]!; }
        if (func_args_count > 3 && func_args[3] != null) { Track1Hico = (int)func_args[3]!; }
        if (func_args_count > 4 && func_args[4] != null) { Track2Hico = (int)func_args[4]!; }
        if (func_args_count > 5 && func_args[5] != null) { Track3Hico = (int)func_args[5]!; }
        if (func_args_count > 6 && func_args[6] != null) { Track1read = (int)func_args[6]!; }
        if (func_args_count > 7 && func_args[7] != null) { Track2read = (int)func_args[7]!; }
        if (func_args_count > 8 && func_args[8] != null) { Track3read = (int)func_args[8]!; }
        if (func_args_count > 9 && func_args[9] != null) { Track1write = (int)func_args[9]!; }
        if (func_args_count > 10 && func_args[10] != null) { Track1writeCoercivity = (int)func_args[10]!; }
        if (func_args_count > 11 && func_args[11] != null) { Track2write = (int)func_args[11]!; }
        if (func_args_count > 12 && func_args[12] != null) { Track2writeCoercivity = (int)func_args[12]!; }
        if (func_args_count > 13 && func_args[13] != null) { Track3write = (int)func_args[13]!; }
        if (func_args_count > 14 && func_args[14] != null) { Track3writeCoercivity = (int)func_args[14]!; }
        if (func_args_count > 15 && func_args[15] != null) { TrackJIS1 = (int)func_args[15]!; }
        if (func_args_count > 16 && func_args[16] != null) { TrackJIS2 = (int)func_args[16]!; }

        // The order here must match the override indices above. Moving an entry would send a
        // caller's value to the wrong setting.
        int[] settings = new int[]{
            Track1,
            Track2,
            Track3,
            Track1Hico,
            Track2Hico,
            Track3Hico,
            Track1read,
            Track2read,
            Track3read,
            Track1write,
            Track1writeCoercivity,
            Track2write,
            Track2writeCoercivity,
            Track3write,
            Track3writeCoercivity,
            TrackJIS1,
            TrackJIS2
        };
        res = smart.MagConfig(settings);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }

    /// <summary>
    /// Reads one track buffer. The track number defaults to 1 and is cast to byte, so the argument
    /// must fit in 0–255.
    /// </summary>
    public uint MagGetBuffer(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        byte Track = 1;
        if (func_args_count > 0 && func_args[0] != null) { Track = (byte)func_args[0]!; }

        string readData = "";
        int readDataLength;
        res = smart.MagGetBuffer(Track, ref readData, out readDataLength);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }
        // A negative length is logged as a read failure, but the result code stays 0 and
        // `readData` is still returned in `func_result`.
        if (readDataLength < 0)
        {
            console_msg = $"read failed, length={readDataLength}";
        }

        func_result = readData;

        return res;
    }

    /// <summary>
    /// Reads one track like `MagGetBuffer`, but returns the track number alongside the data. For
    /// example, track 2 with data "abc" gives {"track":2,"data":"abc"}.
    /// </summary>
    public uint MagGetBufferAndTrack(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        byte Track = 1;
        if (func_args_count > 0 && func_args[0] != null) { Track = (byte)func_args[0]!; }

        string readData = "";
        int readDataLength;
        res = smart.MagGetBuffer(Track, ref readData, out readDataLength);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }
        if (readDataLength < 0)
        {
            console_msg = $"read failed, length={readDataLength}";
        }

        var joFunc_Result = new JsonObject
        {
            {"track", Track},
            {"data", readData}
        };

        func_result = JsonSerializer.Serialize(joFunc_Result);

        // Appends the object's values, joined by ", " and wrapped in brackets, after any
        // read-failure text already in the log.
        console_msg += "[" + JoinJsonValues(joFunc_Result, ", ") + " ]";

        return res;
    }

    /// <summary>
    /// Reads up to four track buffers in one call. Tracks 1–3 are read by default and the JIS track
    /// is not, and each flag argument must be a JSON boolean.
    /// </summary>
    public uint MagGetAllBuffer(JsonArray func_args, ref string func_result, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        bool isReadTrack1 = true;
        bool isReadTrack2 = true;
        bool isReadTrack3 = true;
        bool isReadTrackJIS = false;
        if (func_args_count > 0 && func_args[0] != null) { isReadTrack1 = (bool)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { isReadTrack2 = (bool)func_args[1]!; }
        if (func_args_count > 2 && func_args[2] != null) { isReadTrack3 = (bool)func_args[2]!; }
        if (func_args_count > 3 && func_args[3] != null) { isReadTrackJIS = (bool)func_args[3]!; }

        string Track1 = "";
        string Track2 = "";
        string Track3 = "";
        string TrackJIS = "";
        int TrackNum = 4;
        // Holds one length per track, in the order Track1, Track2, Track3, TrackJIS, matching the
        // order of the ref strings passed to `MagGetAllBuffer`.
        int[] readDataLength = new int[TrackNum];

        res = smart.MagGetAllBuffer(isReadTrack1, ref Track1, isReadTrack2, ref Track2, isReadTrack3, ref Track3, isReadTrackJIS, ref TrackJIS, ref readDataLength);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }
        for (int i = 0; i < TrackNum; i++)
        {
            // The log uses the zero-based index, so "track 0" refers to Track1 and "track 3" to
            // TrackJIS. Failed tracks are logged without changing the result code.
            if (readDataLength[i] < 0)
            {
                console_msg += $"track {i} read failed, length={readDataLength[i]}" + " ";
            }
        }

        // All four keys are always present. A track that was not requested keeps its "" start
        // value unless `MagGetAllBuffer` writes it.
        var joFunc_Result = new JsonObject
        {
            {"Track1", Track1},
            {"Track2", Track2},
            {"Track3", Track3},
            {"TrackJIS", TrackJIS},
        };

        func_result = JsonSerializer.Serialize(joFunc_Result);

        console_msg += "[" + JoinJsonValues(joFunc_Result, ", ") + " ]";

        return res;
    }

    /// <summary>
    /// Writes a string to one track buffer. The track defaults to 1 and the data to the empty
    /// string, and both are passed to `smart.MagSetBuffer` unchecked.
    /// </summary>
    public uint MagSetBuffer(JsonArray func_args, ref string console_msg)
    {
        uint res = 0;
        int func_args_count = func_args.Count;
        byte Track = 1;
        string Data = "";
        if (func_args_count > 0 && func_args[0] != null) { Track = (byte)func_args[0]!; }
        if (func_args_count > 1 && func_args[1] != null) { Data = (string)func_args[1]!; }

        res = smart.MagSetBuffer(Track, Data);
        if (res != 0)
        {
            console_msg = "failed";
            return res;
        }

        return res;
    }
}

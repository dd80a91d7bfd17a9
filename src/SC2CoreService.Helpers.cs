/*
 * Helpers for the device service. They classify a contactless card from its ATR bytes, test
 * strings as base64 or as file paths, and find a device by its description. They read device
 * status to tell card presence and busy state, and keep the network server session in step with
 * each NetConnect and NetClose so wrappers can run a call with that session opened or closed and
 * then restore it. They also run contact IC reader steps that branch on dev_type, encrypt one
 * password block with AES, and send event messages as JSON. Shared state lives in DeviceCtx and
 * device_session, and the smart object performs the device calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using TelriRio.SMART.DevCode;
using System.Windows;
using System.Windows.Controls;

namespace TelriRio;

public abstract partial class SC2CoreService
{
    /// <summary>
    /// Returns a card type from ATR bytes, with a separate set of byte checks for DUALi readers,
    /// and UNSET when no check matches. Lengths are checked against nibble values, not atr.Length,
    /// so a short array can throw IndexOutOfRangeException.
    /// </summary>
    public RFType CheckCardType(byte[] atr, string rfreader)
    {
        if (IsDUALi(rfreader))
        {
            // DUALi path: atr[0] must be 0x3B and the low four bits of atr[1] must exceed 4, so
            // for example atr[1] = 0x8F passes; then atr[4] alone picks the type.
            if (atr[0] == 0x3B && (atr[1] & 0x0F) > 4)
            {
                if (atr[4] == 0xF0 || atr[4] == 0x01) //MIFARE 1/2K, MIFARE 4K
                    return RFType.MIFARE;
                else if (atr[4] == 0xFD || atr[4] == 0x02) //LRI, LRIS, LR420
                    return RFType.TYPE15693;
            }
        }
        else
        {
            if (atr[0] == 0x3B)
            {
                int nAtrLen = 0;
                if ((atr[1] & 0xF0) == 0x80)
                {
                    // nAtrLen is the low four bits of atr[1], so it is at most 15; each deeper
                    // test needs a larger value before it reads further bytes.
                    nAtrLen = (byte)(atr[1] & 0x0F);
                    if (nAtrLen >= 2 && atr[2] == 0x80 && atr[3] == 0x01)
                    {
                        if (nAtrLen >= 4 && atr[4] == 0x80 && atr[5] == 0x4F)
                        {
                            // Only when atr[7..11] match this exact sequence are atr[12] and then
                            // atr[13..14] examined.
                            if (nAtrLen >= 12 && atr[7] == 0xA0 && atr[8] == 0x00 && atr[9] == 0x00 && atr[10] == 0x03 && atr[11] == 0x06)
                            {
                                switch (atr[12])
                                {
                                    case 0x01:
                                    case 0x02:
                                    case 0x03:
                                        return RFType.TYPE14443A; // VALRARIX_14443A_DETECTED;
                                    case 0x05:
                                    case 0x06:
                                    case 0x07:
                                        return RFType.TYPE14443B; // VALRARIX_14443B_DETECTED;
                                    case 0x0a:
                                    case 0x0b:
                                    case 0x0c:
                                    case 0x09:
                                        return RFType.TYPE15693; // VALRARIX_15693_DETECTED;
                                    // Values 0x00 and anything unlisted fall through to the
                                    // two-byte check below instead of returning.
                                    case 0x00:
                                        break;
                                    default:
                                        break;
                                }
                                // atr[13] and atr[14] form a big-endian 16-bit value, for example
                                // 0x00 and 0x26 give 0x0026, which maps to MIFARE. These two bytes
                                // are read even though nAtrLen is only checked against 12.
                                int type = 0;
                                type = atr[13] << 8;
                                type = type | atr[14];

                                switch (type)
                                {
                                    case 0x0001:
                                    case 0x0002:
                                    case 0x0003:
                                    case 0x0026:
                                        return RFType.MIFARE;  // VALRARIX_MIFARE_DETECTED; 
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return RFType.UNSET;
    }
    /// <summary>
    /// Joins only the values of the object's properties in enumeration order, dropping the names; a
    /// null value is written as the text null.
    /// </summary>
    public string JoinJsonValues(JsonObject json, string separator = ", ")
    {
        return string.Join(separator, json.Select(kv => kv.Value == null ? "null" : kv.Value.ToString()));
    }
    public string JoinValues<TPair, TValue>(IEnumerable<TPair> source, Func<TPair, TValue> valueSelector, string separator = ", ")
    {
        // A null selector result becomes the text null, so the output always has one entry per
        // source item.
        return string.Join(separator, source.Select(x => valueSelector(x)?.ToString() ?? "null"));
    }
    public bool IsBase64(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return false;
        // Anything up to and including ";base64," is dropped, so "data:image/png;base64,QUJD" is
        // checked as "QUJD".
        input = input.Trim();
        const string prefix = ";base64,";
        int idx = input.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
        if (idx >= 0) // "data:image/png;base64,"
            input = input.Substring(idx + prefix.Length);
        try
        {
            // Validity is decided by whether the decode throws; the decoded bytes are discarded.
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

        // URI 형태(http(s)://...)는 별도 처리하는 경우가 많아서
        // 여기서는 로컬 파일 시스템 경로만 검사
        if (input.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return false;

        // 경로에 허용되지 않는 문자가 있으면 파일 경로가 아님
        if (input.Length > 260) // Win MAX_PATH
            return false;
        // The checks run from cheapest to most specific, and the first match decides, so any
        // string containing a slash or backslash counts as a path at the later Contains test.
        if (input.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            return false;

        // 절대경로: C:\..., \\server\share\...
        if (Path.IsPathRooted(input))
            return true;

        // 상대경로: .\.\img\sample.png, ./img/sample.png
        if (input.StartsWith(@".\") || input.StartsWith("./"))
            return true;

        // 그 외(슬래시 포함) → 상대경로로 간주
        if (input.Contains('\\') || input.Contains('/'))
            return true;

        // 마지막 안전장치: 실제 파일 존재 여부로 판단
        return System.IO.File.Exists(input) || Uri.IsWellFormedUriString(input, UriKind.Absolute);
    }
    /// <summary>
    /// Lists devices for connect_option and picks the first whose desc equals target_devdesc by an
    /// exact, case-sensitive comparison. On failure selected_device stays default and console_msg
    /// gets the reason.
    /// </summary>
    public bool GetTargetDevice(string target_devdesc, int connect_option, out SC2.CSC2.PRINTERITEM selected_device, ref string console_msg)
    {
        selected_device = default;
        var deviceList = new SC2.CSC2.PRINTERLIST();
        smart.GetDeviceList(ref deviceList, connect_option);

        // Rejects an empty list and an item array shorter than n, so the loop below can index up
        // to n - 1.
        if (deviceList.n <= 0 || deviceList.item == null || deviceList.item.Length < deviceList.n)
        {
            console_msg = "failed : no device found";
            return false;
        }
        int target_dev = -1;
        for (int i = 0; i < deviceList.n; i++)
        {
            if (deviceList.item[i].desc.Equals(target_devdesc))
            {
                target_dev = i;
                break;
            }
        }
        if (target_dev < 0)
        {
            console_msg = "failed : " + target_devdesc + " is not found";
            return false;
        }

        selected_device = deviceList.item[target_dev];
        return true;
    }

    /// <summary>
    /// Reads the GetStatus value in the layout that matches the device group and tests it against a
    /// group-specific mask. Groups not listed use the same mask and layout as SMART30/SMART50.
    /// </summary>
    private bool IsDetectCard(SC2.CSC2.SMART_DEVGROUP devgroup)
    {
        ulong mask;
        bool result = false;

        switch (devgroup)
        {
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART30:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART50:
                mask = 3145728UL;
                result = ((((ulong)GetStatus())) & mask) != 0;
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART31:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART51:
                mask = 9175040UL;
                result = ((((ulong)GetStatus())) & mask) != 0;
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART32:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART52:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART62:
                mask = 0xB00000000UL;
                // For this group the mask is applied to the ms2 word of the SMSTATX2 structure,
                // not to a single ulong.
                result = (((SC2.CSC2.SMSTATX2)(GetStatus())).s52.ms2 & mask) != 0;
                break;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81H:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                mask = 0x1E0000000000UL;
                // For the SMART81 family the status is an array, and only its first element is
                // tested.
                result = ((((ulong[])GetStatus())[0]) & mask) != 0;
                break;
            default:
                mask = 3145728UL;
                result = ((((ulong)GetStatus())) & mask) != 0;
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns true when any busy bit for the group is set. For a group not listed it always
    /// returns true.
    /// </summary>
    protected bool IsBusy(SC2.CSC2.SMART_DEVGROUP devgroup)
    {
        switch (devgroup)
        {
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART30:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART50:
                return (((ulong)GetStatus()) & (ulong)DevCode50.StatusCode.SMSC_M_MASK) != 0;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART31:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART51:
                return (((ulong)GetStatus()) & (ulong)DevCode51.StatusCode.S51PS_M_MASK) != 0;
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART32:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART52:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART62:
                {
                    ulong ms1_mask = 0x002600001F390001UL;

                    ulong ms2_mask = (ulong)DevCode52.StatusCode.SX2PS_M2_MASK;

                    var status = (SC2.CSC2.SMSTATX2)GetStatus();
                    // For the 32/52/62 group both status words are checked and either one being
                    // nonzero against its mask means busy.
                    bool ms1HasActive = (status.s52.ms1 & ms1_mask) != 0;
                    bool ms2HasActive = (status.s52.ms2 & ms2_mask) != 0;
                    return ms1HasActive || ms2HasActive;
                }
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81H:
            case SC2.CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                return (((ulong[])GetStatus())[0] & (ulong)DevCode81.StatusCode.S81PS_M_MASK) != 0;
            default:
                return true;
        }
    }

    /// <summary>
    /// Sleeps at least one interval before the first status check and has no timeout, so it returns
    /// only after IsBusy reports false. For a group IsBusy does not list it never returns.
    /// </summary>
    protected void WaitForDeviceReady(SC2.CSC2.SMART_DEVGROUP devgroup, int msinterval= 100)
    {
        do
        {
            Thread.Sleep(msinterval);
        } while (IsBusy(devgroup));
    }

    /// <summary>
    /// Derives the connection type from device info and also stores it in DeviceCtx.ConnectionType,
    /// so later IsConnectType calls see the refreshed value. Any dev_type other than USB is treated
    /// as NET.
    /// </summary>
    protected ConnectOption RefreshConnectType(string devdesc =null)
    {
        devdesc = devdesc ?? DeviceCtx.DeviceDescription;
        var devInfo = new SC2.CSC2.PRINTERINFO();
        smart.GetDeviceInfo(ref devInfo, devdesc);
        ConnectOption connectOption = ConnectOption.NONE;
        if (devInfo.std.dev_type == (int)SC2.CSC2.SMART_INTERFACE.INTERFACE_USB)
        {
            if (devInfo.std.usb.is_bridge)
            {
                connectOption = ConnectOption.USBNET;
            }
            else
            {
                connectOption = ConnectOption.USB;
            }
        }
        else
        {
            connectOption = ConnectOption.NET;
        }
        DeviceCtx.ConnectionType = connectOption; 
        return connectOption;
    }
    protected bool IsConnectType(ConnectOption connect_option)
    {
        // Only the PROTO_MASK bits are compared, so other flags in ConnectionType do not affect
        // the result.
        return ((DeviceCtx.ConnectionType & ConnectOption.PROTO_MASK) == connect_option);
    }
    protected bool IsDeviceOpened()
    {
        return (DeviceCtx.State == DeviceState.Opened);
    }
    protected void SetDeviceState(DeviceState state)
    {
        DeviceCtx.State = state;
        // Leaving the Opened state also marks the net server session as disconnected, without
        // calling NetClose.
        if (state != DeviceState.Opened)
            device_session.NetServerState = NetServerState.Disconnected;
    }

    protected bool IsNetServerConnected()
    {
        return device_session.IsNetServerConnected;
    }

    protected bool IsNetServerDisconnected() 
    { 
        return device_session.IsNetServerDisconnected;
    }
    /// <summary>
    /// Returns 0 at once if already connected. Otherwise it closes first and connects only if that
    /// close returned 0. Credentials fall back from the arguments to the session values to "admin".
    /// </summary>
    protected uint ConnectNetServer(string? password =null, string? inputid = null)
    {
        if (IsNetServerConnected())
            return 0;
        var id = inputid ?? device_session.NetId ?? "admin";
        var pw = password ?? device_session.NetPassword ?? "admin";

        uint ret = 0;
        ret = smart.NetClose();
        device_session.NetServerState = NetServerState.Disconnected;

        if (ret != 0) return ret;

        ret = smart.NetConnect(id, pw);
        if(ret == 0)
        {
            // Only the password is written back to the session; the id used is not stored.
            device_session.NetPassword = pw;
            device_session.NetServerState = NetServerState.Connected;
        }
        else
        {
            device_session.NetServerState = NetServerState.Disconnected;
        }
        return ret;
    }
    protected uint CloseNetServer()
    {
        if (IsNetServerDisconnected())
            return 0;
        // The session is marked disconnected even when NetClose returns an error.
        uint ret = smart.NetClose();
        device_session.NetServerState = NetServerState.Disconnected;
        return ret;
    }

    protected (uint retConnect, uint retDisconnect, uint value) ExecuteWithNetConnection(
        Func<uint> func)
    {
        // Runs func with the net server session closed, then reconnects only if it was not already
        // disconnected. func runs even if the close fails; close and reconnect errors are reported
        // separately in the tuple.
        var disconnected = IsNetServerDisconnected();
        uint retConnect = 0;
        uint retDisconnect = 0;
        uint netret = 0;


        if(!disconnected)
            netret = CloseNetServer();

        if (netret != 0) retDisconnect = netret;

        var value = func();

        // Reconnect uses the stored session credentials, since none are passed here.
        if(!disconnected)
            netret = ConnectNetServer();

        if (netret != 0) retConnect = netret;


        return (retConnect, retDisconnect, value);
    }
    protected (uint retConnect, uint retDisconnect, uint value) ExecuteWithNetConnection2(
        Func<uint> func)
    {
        // Mirror of ExecuteWithNetConnection: opens the session for func only if it was not
        // connected and closes it again afterwards. func still runs when the connect fails.
        var connected = IsNetServerConnected();
        uint retConnect = 0;
        uint retDisconnect = 0;
        uint netret = 0;


        if (!connected)
            netret = ConnectNetServer();

        if (netret != 0) retConnect = netret;


        var value = func();

        if (!connected)
            netret = CloseNetServer();

        if (netret != 0) retDisconnect = netret;

        return (retConnect, retDisconnect, value);
    }
    /// <summary>
    /// Tries func with input, and if it fails tries the other device number: 1 switches to 2, and
    /// anything else switches to 1. The tuple holds the device number tried last and its result,
    /// so a failure on 1 followed by a success on 2 gives (2, 0).
    /// </summary>
    protected (int UsedDev, uint Ret) ExecuteWithDevFallback(
        int input,
        Func<int, uint> func)
    {
        int trial = input;
        uint result = func(trial);
        if (result != 0)
        {
            trial = (trial == 1) ? 2 : 1;
            result = func(trial);
        }
        return (trial, result);
    }

    /// <summary>
    /// Encrypts one 16-byte block built from the first 6 bytes of pw, 2 bytes of headresist and the
    /// first 8 bytes of pad1. The key comes from PBKDF2 over key with the PBK_STRING salt, and the
    /// IV is the first 16 bytes of pad2. Shorter inputs make Array.Copy throw. The return value is
    /// always 0.
    /// </summary>
    protected int EncPWKey(
        string pw,
        byte[] headresist,
        byte[] key,
        string pad1,
        string pad2,
        ref byte[] outbuf)
    {
        const int BLOCK_SIZE = 128 / 8;

        byte[] pData = new byte[BLOCK_SIZE];
        byte[] tmpInfo = Encoding.ASCII.GetBytes(pw);
        byte[] tmpIV = Encoding.ASCII.GetBytes(pad1);

        Array.Copy(tmpInfo, 0, pData, 0, 6);
        Array.Copy(headresist, 0, pData, 6, 2);
        Array.Copy(tmpIV, 0, pData, 8, 8);

        byte[] hashKey = new byte[16];
        byte[] saltBytes = Encoding.ASCII.GetBytes(PBK_STRING);
        hashKey = new Rfc2898DeriveBytes(key, saltBytes, 10, HashAlgorithmName.SHA1).GetBytes(16);

        // ---- AES-CBC(Stap1) ----
        var ae = Aes.Create();
        ae.KeySize = 128;
        ae.Mode = CipherMode.CBC;
        ae.Padding = PaddingMode.None; // 수동 패딩
        ae.Key = hashKey;

        byte[] iv2 = Encoding.ASCII.GetBytes(pad2);
        byte[] curIV = new byte[16];
        Array.Copy(iv2, 0, curIV, 0, curIV.Length);
        ae.IV = curIV;

        // With no padding and a 16-byte input, outbuf is exactly one 16-byte block.
        ICryptoTransform enc = ae.CreateEncryptor(ae.Key, ae.IV);

        outbuf = enc.TransformFinalBlock(pData, 0, pData.Length);

        return 0;
    }
    protected uint ICInitProcess(int dev, ref string reader_name)
    {
        uint ret = 0;
        var info = new SC2.CSC2.PRINTERINFO();
        smart.GetDeviceInfo(ref info, DeviceCtx.DeviceDescription);
        // When dev_type is 2, the reader name comes from device info, ic1 for dev 1 and ic2
        // otherwise, each falling back to the other when it is empty, and no IC call is made; ret
        // stays 0.
        if (info.std.dev_type == 2)
        {
            if (dev == 1)
            {
                if (info.opt.ic1 != "")
                    reader_name = info.opt.ic1;
                else
                    reader_name = info.opt.ic2;
            }
            else
            {
                if (info.opt.ic2 != "")
                    reader_name = info.opt.ic2;
                else
                    reader_name = info.opt.ic1;
            }
        }
        else
        {
            ret = smart.ICInit();
            // An ICInit failure is returned as ERR_IC rather than the raw code.
            if (ret != 0) return (uint)SC2.ERROR_CODE.ERR_IC;

            int readercount = 0;
            ret = smart.ICGetReaderCount(ref readercount);
            if (ret != 0) return ret;

            // Each name overwrites reader_name, so only the last index's name is left before the
            // reader info call below, which also receives it by ref.
            for (int i = 0; i < readercount; i++)
            {
                ret = smart.ICGetReaderName(i, ref reader_name);
            }
            int bIsSAM = 0;
            if (dev == 1)
                ret = smart.ICGetICReaderInfo(ref bIsSAM, ref reader_name);
            else
                ret = smart.ICGetSIMReaderInfo(ref bIsSAM, ref reader_name);
        }
        return ret;
    }
    /// <summary>
    /// When dev_type is 2, a single ICPowerOn call both powers the card and fills btATR. Otherwise
    /// the ATR is fetched only after ICContact returns 0.
    /// </summary>
    protected uint ICContactProcess(int dev, ref byte[] btATR)
    {
        uint ret = 0;
        var info = new SC2.CSC2.PRINTERINFO();
        smart.GetDeviceInfo(ref info, DeviceCtx.DeviceDescription);
        if (info.std.dev_type == 2)
        {
            ret = smart.ICPowerOn(dev, ref btATR);
            return ret;
        }

        ret = smart.ICContact(dev);
        if (ret != 0) return ret;

        ret = smart.ICGetATR(dev, ref btATR);

        return ret;
    }
    /// <summary>
    /// Undoes ICContactProcess for the same dev_type: power off when dev_type is 2, ICUninit
    /// otherwise.
    /// </summary>
    protected uint ICResetProcess(int dev)
    {
        uint ret = 0;
        var info = new SC2.CSC2.PRINTERINFO();
        smart.GetDeviceInfo(ref info, DeviceCtx.DeviceDescription);
        if (info.std.dev_type == 2)
        {
            ret = smart.ICPowerOff(dev);
            return ret;
        }
        ret = smart.ICUninit(dev);
        return ret;
    }

    /// <summary>
    /// Compares count bytes of src from start with the start of prefix, for example src {1,2,3},
    /// start 1, count 2, prefix {2,3} gives true. A count of 0 or less returns true, and src is not
    /// range-checked, so start + count past its end throws.
    /// </summary>
    public bool StartsWith(byte[] src, int start, int count, byte[] prefix)
    {
        if (count > prefix.Length) return false;
        for (int i = 0; i < count; i++)
            if (src[start + i] != prefix[i]) return false;
        return true;
    }
    private string Bin2Str(byte[] data)
    {
        return Bin2Str(data, data.Length);
    }

    /// <summary>
    /// Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF " with
    /// a trailing space. A len larger than data.Length throws.
    /// </summary>
    protected string Bin2Str(byte[] data, int len)
    {
        string strbuf = "";

        for (int i = 0; i < len; i++)
            strbuf += string.Format("{0:X02} ", data[i]);

        return strbuf;
    }

    /// <summary>
    /// Builds an event message whose Result.func0 has success true, func_name prefixed with
    /// "Event", the message as data and error_code "0", with empty ResponseID and msg fields.
    /// Without a messenger the returned task is already complete with false.
    /// </summary>
    protected Task<bool> SendMessageAsync(string func_name, string message, IClientMessenger? messenger)
    {
        const string header = "Event";
        var msg = new JsonObject
        {
            { "header", header}
        };

        msg.Add("Result", new JsonObject());
        msg.Add("ResponseID", "");
        msg.Add("msg", "");
        ((JsonObject)msg["Result"]).Add("func0", new JsonObject{
                                                                    {"success" , true },
                                                                    {"func_name", header+func_name},
                                                                    {"data", message},
                                                                    {"error_code", 0.ToString("X")},
                                                                  });

        string jsonString = System.Text.Json.JsonSerializer.Serialize(msg);

        if (messenger != null)
            return messenger.SendAsync(jsonString);
        else
            return Task.FromResult(false);
    }
}

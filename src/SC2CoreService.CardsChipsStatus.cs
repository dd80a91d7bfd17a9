/*
 * Implements the card-handling, chip-reader, status and firmware commands of SC2CoreService. Each
 * public method reads positional arguments from a JsonArray, falling back to defaults when they
 * are missing. It then calls the smart printer library and reports back through a UInt32 code, an
 * optional func_result string and console_msg text. Shared state ties the methods together.
 * DCLOpenDeviceEx fills DeviceCtx (description, PID, device group, connection type), and
 * UpdateFirmware, GetStatus, GetX2Status and the RF/IC power commands branch on it. The
 * reader-name methods store names that RFPowerOn matches, and the power-on, ATR and card-out
 * methods maintain the cached card ATR in device_session.
 */
namespace TelriRio
{
    using SC2;
    using SC2.SmartPrinterLib;
    using System;
    using System.Runtime.CompilerServices;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Windows;
    using System.Windows.Forms;



    public abstract partial class SC2CoreService
    {
        /// <summary>
        /// Receives firmware as base64 text, possibly spread over several calls collected in the
        /// client's accumulator. It checks the decoded image against the current device group and
        /// prepends a group-specific header where one is needed. It then writes the result to the
        /// printer. On success func_result is "1".
        /// </summary>
        public UInt32 UpdateFirmware(JsonArray func_args, ref string func_result, ref string console_msg, CommandContext ctx)
        {
            UInt32 iret = 0;
          
            int argc = func_args.Count;
            string firmwareData = "";

            // A missing or null first argument leaves firmwareData empty, so an empty piece is
            // added to the accumulator.
            if (argc > 0 && func_args[0] != null)
                firmwareData = (string)func_args[0];
            if (argc > 1 && func_args[1] != null)
            {
                string fileName = (string)func_args[1];
            }

            // A false result means the collected data would exceed the accumulator's maximum. The
            // collected data is dropped so a later call starts over, and ERR_PARAMETER_INVALID is
            // returned.
            if (!ctx.ClientCtx.Accumulator.AddReceivedData(firmwareData))
            {
                console_msg = "failed : received data exceeds maximum size";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return (uint)ERROR_CODE.ERR_PARAMETER_INVALID;
            }

            // While the accumulator still reports IN_PROGRESS, a call only stores its piece and
            // returns success. Decoding and sending happen only on the call after which the state
            // is no longer IN_PROGRESS.
            if (ctx.ClientCtx.Accumulator.IsTransferState(TransferState.IN_PROGRESS))
            {
                return (uint)ERROR_CODE.SUCCESS;
            }

            string data = ctx.ClientCtx.Accumulator.GetReceivedData();
            const string base64Prefix = ";base64,";

            // data:image/png;base64,BASE64STRING
            string base64;
            // The text is cut after the first ;base64, marker, so
            // data:application/octet-stream;base64,XXXX decodes only XXXX. Text without the marker
            // is decoded whole.
            if (data.Contains(base64Prefix))
            {
                base64 = data.Substring(data.IndexOf(base64Prefix) + base64Prefix.Length);
            }
            else
            {
                base64 = data;
            }

            byte[] firmwareBytes;
            try
            {
                // FromBase64String throws FormatException for characters outside the base64
                // alphabet or a bad length. That case is caught, the accumulator is cleared, and
                // ERR_INVALID_PARAM is returned.
                firmwareBytes = Convert.FromBase64String(base64);
            }
            catch (FormatException)
            {
                console_msg = "failed : invalid firmware data";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return (uint)ERROR_CODE.ERR_INVALID_PARAM;
            }

            // The image must pass FirmwareImagePolicy for DeviceCtx.DeviceGroup, so the group must
            // already have been set by DCLOpenDeviceEx. A rejected image also clears the
            // accumulator.
            if (!FirmwareImagePolicy.IsValrarixPrinterFirmware(firmwareBytes, DeviceCtx.DeviceGroup))
            {
                console_msg = "failed : invalid firmware file";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return (uint)ERROR_CODE.ERR_INVALID_PARAM;
            }

            // 2) 데이터 길이 및 체크섬
            int fwtype = 1; // default: both
            // fileSize is the decoded image length. totalSize, set in the switch, is the number of
            // payload bytes the send step writes, header included.
            int fileSize = firmwareBytes.Length;
            int hdrSize = 0;
            int totalSize = 0;
            byte[] payload = null;

            // Groups 30 and 50 get a header with hdrSize 8 built from the length alone. Groups 31,
            // 51, 81 and 81H get a header with hdrSize 20 built from the length and fwtype, plus a
            // CRC32. Groups 32, 52, 62 and 81PLUS send the image unchanged. For example, a
            // 100000-byte image gives totalSize 100020 for group 51 and 100000 for group 52.
            switch (DeviceCtx.DeviceGroup)
            {
                case CSC2.SMART_DEVGROUP.GROUP_SMART30:
                case CSC2.SMART_DEVGROUP.GROUP_SMART50:
                    {
                        SC2.SmartPrinterLib.FirmwareHeader.SMART_IO_CTL_HEADER header = new();
                        hdrSize = 8;
                        totalSize = fileSize + hdrSize;
                        header.MakeHeader((uint)fileSize);
                        payload = header.GetHeader().Concat(firmwareBytes).ToArray();
                        break;
                    }
                case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                    {
                        SC2.SmartPrinterLib.FirmwareHeader.SMART51_IO_CTL_HEADER header = new();
                        hdrSize = 20;
                        totalSize = fileSize + hdrSize;
                        header.MakeHeader((uint)fileSize, fwtype);
                        // MakeCRC32 receives the image bytes together with totalSize, which
                        // already counts the 20 header bytes.
                        header.MakeCRC32(firmwareBytes, totalSize);
                        payload = header.GetHeader().Concat(firmwareBytes).ToArray();
                        break;
                    }
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    {
                        totalSize = fileSize;
                        payload = firmwareBytes;
                        break;
                    }
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                    {
                        SC2.SmartPrinterLib.FirmwareHeader.SMART81_IO_CTL_HEADER header = new();
                        hdrSize = 20;
                        totalSize = fileSize + hdrSize;
                        header.MakeHeader((uint)fileSize, fwtype);
                        header.MakeCRC32(firmwareBytes, totalSize);
                        payload = header.GetHeader().Concat(firmwareBytes).ToArray();
                        break;
                    }
                // Any other group returns ERR_INVALID_PARAM before anything is written.
                default:
                    console_msg = "Not Supported Device";
                    return (uint)ERROR_CODE.ERR_INVALID_PARAM;
            }

            // 3) 전송
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                // USB and USB-bridge connections write the payload in pieces of 32 KB, or 1 MB for
                // groups 52 and 62, reusing one buffer. For example, totalSize 70000 with
                // 32768-byte pieces writes 32768, 32768 and 4464 bytes, reporting progress 0.468…,
                // 0.936… and 1.
                int chunk = 32768; // 32 KB
                if (DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART52 || DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART62)
                    chunk = 1024 * 1024; // 1 MB

                byte[] buf = new byte[chunk];
                int sent = 0;
                while (sent < totalSize)
                {
                    int rest = totalSize - sent;
                    int curr = rest < chunk ? rest : chunk;
                    // On the last piece only the first curr bytes of buf are refreshed, and the
                    // length passed to WriteData is curr, not the buffer size.
                    Array.Copy(payload, sent, buf, 0, curr);
                    sent += curr;
                    // A failed chunk stops the loop, and its result reaches the check below.
                    iret = smart.WriteData(buf, curr);
                    if (iret != 0)
                        break;

                    // 진행률
                    float percent = (float)sent / (float)totalSize;
                    // Progress is the fraction sent so far, formatted with the invariant culture
                    // so it does not depend on the machine's locale. Wait blocks until the message
                    // task finishes, so the next piece is written only afterwards.
                    SendMessageAsync("UpdateFirmware", percent.ToString(System.Globalization.CultureInfo.InvariantCulture), ctx?.Messenger).Wait();
                }
            }
            else if (IsConnectType(ConnectOption.NET))
            {
                // A network connection sends the whole payload in one write and reports no
                // progress.
                iret = smart.WriteData(payload, totalSize);
            }
            else
            {
                // Reached when the connection is none of USB, USB bridge or network. Nothing is
                // written.
                console_msg = "failed : Device is not connected";
                return (uint)ERROR_CODE.ERR_DEVICE_NOT_CONNECTED;
            }

            // iret holds the code of the failed piece or of the single network write, and is
            // returned unchanged.
            if (iret != 0)
            {
                console_msg = "failed";
                return iret;
            }

            // Only a successful write reaches here. It marks the net server state Unknown, and "1"
            // in func_result signals success.
            device_session.NetServerState = NetServerState.Unknown;
            func_result = "1";
            return iret;
        }

        /// <summary>
        /// Reopens the printer. It closes any open device, resolves the target, opens it, and fills
        /// DeviceCtx with the description, PID, device group and connection type that other
        /// commands depend on. Arguments are target (default "SMART-81"), open mode (default 2) and
        /// a timeout for resolving the target (default 1).
        /// </summary>
        public UInt32 DCLOpenDeviceEx(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
    
            
            int argc = func_args.Count;
            string target = "SMART-81";
            int mode = 2;
            int timeout = 1;

            if (argc > 0 && func_args[0] != null)
                target = (string)func_args[0];
            // The explicit JsonNode casts to int throw if an argument is not a number, so a
            // malformed request ends in an exception rather than an error code.
            if (argc > 1 && func_args[1] != null)
                mode = (int)func_args[1];
            if (argc > 2 && func_args[2] != null)
                timeout = (int)func_args[2];
          
         
            // 1) 장치가 열려 있으면 닫기
            iret = 0;
            // An open device is closed first, together with the net server if that is not already
            // disconnected, and marked Closed. The close code in iret is overwritten by the open
            // below.
            if (IsDeviceOpened())
            {
                if (!IsNetServerDisconnected())
                {
                    CloseNetServer();
                }
                iret = smart.DCLCloseDevice();
                SetDeviceState(DeviceState.Closed);
            }

            // Clearing DeviceCtx before resolving ensures no description, PID or group from the
            // previous device survives.
            DeviceCtx.Reset();

            // 2) 연결 대상 targetitem 결정

            GetTargetDevice(target, timeout, out var targetitem, ref console_msg);
            // targetitem comes from GetTargetDevice. Its desc is what gets opened, and its pid
            // gives a first device group that is replaced after opening.
            DeviceCtx.DeviceDescription = targetitem.desc;
            DeviceCtx.Pid = targetitem.pid;
            DeviceCtx.DeviceGroup = smart.GetDeviceGroup(targetitem.pid);

            // If the open fails, its code is returned while DeviceCtx already holds the new
            // description and group, but the state is not set to Opened.
            iret = smart.DCLOpenDevice2Ex(DeviceCtx.DeviceDescription, mode);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            // pinfo is read from the opened device and supplies the PID and interface fields used
            // below.
            CSC2.PRINTERINFO pinfo = new();
            smart.GetDeviceInfo(ref pinfo, DeviceCtx.DeviceDescription);

            RefreshPrinterInfo(DeviceCtx.DeviceDescription);

            // 연결 후 PID 확인 및 정규화
            DeviceCtx.Pid = pinfo.std.pid;
            DeviceCtx.DeviceGroup = smart.GetDeviceGroup(DeviceCtx.Pid);

            // ConnectType 추론: dev_type(1=USB), is_bridge(USBNET), 그 외 NET
            ConnectOption opt = ConnectOption.NONE;
            if (pinfo.std.dev_type == (int)CSC2.SMART_INTERFACE.INTERFACE_USB)
            {
                if (pinfo.std.usb.is_bridge == true)
                    opt = ConnectOption.USBNET;
                else
                    opt = ConnectOption.USB;
            }
            else
            {
                opt = ConnectOption.NET;
            }

            // This connection type decides whether UpdateFirmware sends in pieces and whether the
            // RF and IC commands use the network calls or the init/uninit path.
            DeviceCtx.ConnectionType = opt;
            SetDeviceState(DeviceState.Opened);
            // The check is an ordinal, case-sensitive comparison. A target "SMART-81" resolving to
            // another description gives "<description>, 2 DEVICE CHANGED! ".
            if (!target.Equals(DeviceCtx.DeviceDescription))
                console_msg = DeviceCtx.DeviceDescription + ", " + mode.ToString() + " DEVICE CHANGED! ";
            else
                console_msg = DeviceCtx.DeviceDescription + ", " + mode.ToString();
            return iret;
        }

        /// <summary>
        /// Decodes the first argument from base64 and writes the bytes in one call. With no
        /// argument, the empty string decodes to an empty array and a zero-length write is made.
        /// Text that is not base64 throws FormatException to the caller.
        /// </summary>
        public UInt32 WriteData(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

         
            int argc = func_args.Count;
            string initData = "";


            if (argc > 0 && func_args[0] != null)
                initData = (string)func_args[0];

            byte[] bt_init = System.Convert.FromBase64String(initData);
            iret = smart.WriteData(bt_init, bt_init.Length);

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Reads the RF reader name for a port (default 1), stores it in DeviceCtx.RfReader, and
        /// returns {"dev":port,"name":name}. On non-network connections RFPowerOn looks this stored
        /// name up in the PC/SC reader list, so it must have been set beforehand.
        /// </summary>
        public UInt32 GetRFReaderName(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            
            UInt32 iret = 0;


            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            string name = "";
            iret = smart.GetRFReaderName(port, ref name);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            DeviceCtx.RfReader = name;

            var responseBody = new JsonObject
            {
                { "dev", port },
                { "name", name },
              
            };

            func_result = JsonSerializer.Serialize(responseBody);

            // The console text is JoinJsonValues of the same object, wrapped as "[… ]".
            console_msg = "[" + JoinJsonValues(responseBody, ", ") + " ]";

            return iret;
        }

        /// <summary>
        /// Same shape as GetRFReaderName, but uses ICGetReaderName2 and stores the name in
        /// DeviceCtx.IcReader. A failure leaves the stored name unchanged.
        /// </summary>
        public UInt32 GetICReaderName(JsonArray func_args, ref string func_result, ref string console_msg)
        {
      
            UInt32 iret = 0;


            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            string name = "";
            iret = smart.ICGetReaderName2(port, ref name);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            DeviceCtx.IcReader = name;

         
            var responseBody = new JsonObject
            {
                { "dev", port },
                { "name", name },

            };

            func_result = JsonSerializer.Serialize(responseBody);

            console_msg = "[" + JoinJsonValues(responseBody, ", ") + " ]";

            return iret;
        }

        /// <summary>
        /// Moves the card by a MOVESET code (default MOVESET_CARD_TO_RF). The two flipper moves are
        /// refused with ERR_INVALID_COMMAND when the printer reports no flipper; every other code
        /// goes straight to the device.
        /// </summary>
        public UInt32 Move(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

            int argc = func_args.Count;
            int setcode = (int)SC2.MOVESET.MOVESET_CARD_TO_RF;

            if (argc > 0 && func_args[0] != null)
                setcode = (int)func_args[0];

            bool isFlippable = true;
            // isFlippable starts true, so only a false value written back by the library blocks
            // the flipper moves.
            smart.IsFlippable(ref isFlippable);

            if (!isFlippable)
            {
                if (setcode == (int)MOVESET.MOVESET_CF_TO_RF || setcode == (int)MOVESET.MOVESET_CF_TO_IC)
                {
                    console_msg = "failed : flipper is not installed";
                    return (uint)ERROR_CODE.ERR_INVALID_COMMAND;
                }
            }

            iret = smart.Move(setcode);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Moves the card until a sensor condition is met, translating the request's MoveSensorCmd
        /// value into the library's MOVESET_SENSOR value. Arguments are command, detection method,
        /// speed and detection count.
        /// </summary>
        public UInt32 MoveSensor(JsonArray func_args, ref string console_msg)
        {
            uint iret = 0;

            int argc = func_args.Count;
            int setcode = 0;
            int detection_method = 1;
            // These are the defaults when arguments are missing: detection method 1, speed -10
            // and a detection count of 100.
            int speed = -10;
            int detection_count = 100;

            if (argc > 0 && func_args[0] != null)
                setcode = (int)func_args[0];

            if (argc > 1 && func_args[1] != null)
                detection_method = (int)func_args[1];

            if (argc > 2 && func_args[2] != null)
                speed = (int)func_args[2];

            if (argc > 3 && func_args[3] != null)
                detection_count = (int)func_args[3];

            bool isFlippable = true;
            // A code matching no case passes to the device unchanged. The four flipper cases query
            // IsFlippable and refuse on false; BACK and FRONT do not query it.
            switch (setcode)
            {
                case (int)MoveSensorCmd.MOVESET_SENSOR_BACK:
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_BACK;
                    break;
                case (int)MoveSensorCmd.MOVESET_SENSOR_FRONT:
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_FRONT;
                    break;
                case (int)MoveSensorCmd.MOVESET_SENSOR_FROM_BACK_TO_RF:
                    iret = smart.IsFlippable(ref isFlippable);
                    if (!isFlippable)
                    {
                        console_msg = "failed : no flipper is installed";
                        return (uint)ERROR_CODE.ERR_INVALID_COMMAND;
                    }
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_FROM_BACK_TO_RF;
                    break;
                case (int)MoveSensorCmd.MOVESET_SENSOR_FROM_BACK_TO_IC:
                    iret = smart.IsFlippable(ref isFlippable);
                    if (!isFlippable)
                    {
                        console_msg = "failed : no flipper is installed";
                        return (uint)ERROR_CODE.ERR_INVALID_COMMAND;
                    }
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_FROM_BACK_TO_IC;
                    break;
                case (int)MoveSensorCmd.MOVESET_SENSOR_RF_TO_RF:
                    iret = smart.IsFlippable(ref isFlippable);
                    if (!isFlippable)
                    {
                        console_msg = "failed : no flipper is installed";
                        return (uint)ERROR_CODE.ERR_INVALID_COMMAND;
                    }
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_RF_TO_RF;
                    break;
                case (int)MoveSensorCmd.MOVESET_SENSOR_RF_TO_IC:
                        iret = smart.IsFlippable(ref isFlippable);
                        if (!isFlippable)
                        {
                            console_msg = "failed : no flipper is installed";
                            return (uint)ERROR_CODE.ERR_INVALID_COMMAND;
                        }
                    setcode = (int)SC2.MOVESET_SENSOR.MOVESET_SENSOR_RF_TO_IC;
                    break;
            }

            // iret can only be non-zero here when an IsFlippable query itself failed, and that
            // code is returned without moving the card.
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            iret = smart.MoveSensor(setcode, detection_method, speed, detection_count);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Ignores its arguments and issues MOVESET_CARD_TO_RF. This is the same move as Move with
        /// no argument, but without querying the flipper.
        /// </summary>
        public UInt32 CardMoveRF(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            // 카드를 RF 카드 감지 위치로 이동
            iret = smart.Move((int)SC2.MOVESET.MOVESET_CARD_TO_RF);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Powers on the RF reader and returns the card ATR as hex text. Network connections call
        /// RFPowerOn directly. Other connections initialise PC/SC, find the reader named in
        /// DeviceCtx.RfReader, and connect to it by index.
        /// </summary>
        public UInt32 RFPowerOn(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;   
            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            // A fixed 64-byte buffer is filled through the ref, and the whole buffer is formatted
            // below.
            byte[] btATR = new byte[64];
      
            if (IsConnectType(ConnectOption.NET))
            {
                // ExecuteWithDevFallback supplies x in place of port, and its Ret becomes the
                // result code.
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.RFPowerOn(x, ref btATR);
                }).Ret;
            }
            else
            {
                int index = -1;
                // After RFInit succeeds, every failure below calls RFUninit(port) before
                // returning.
                iret = smart.RFInit();
                if (iret != (uint)ERROR_CODE.SUCCESS)
                {
                    console_msg = "failed : RF Init failed";
                    return iret;
                }

                int cnt = 0;
                iret = smart.RFGetReaderCount(ref cnt);
                if (iret != (uint)ERROR_CODE.SUCCESS)
                {
                    smart.RFUninit(port);
                    console_msg = "failed : RF Get Reader Count failed";
                    return iret;
                }

                // Both names are lower-cased before comparing, so "Reader A 0" matches "reader a
                // 0". The first equal name gives the index.
                string rdrName = DeviceCtx.RfReader;
                rdrName = rdrName.ToLower();

                string retName = "";
                for (int i = 0; i < cnt; i++)
                {
                    iret = smart.RFPCSCGetReaderName(i, ref retName);
                    if (iret != (uint)ERROR_CODE.SUCCESS)
                    {
                        smart.RFUninit(port);
                        console_msg = "failed : RF PCSC Get Reader Name failed";
                        return iret;
                    }

                    string retNameLower = retName.ToLower();
                    if (retNameLower.Equals(rdrName))
                    {
                        index = i;
                        break;
                    }
                }

                // No match among cnt readers, including when cnt is 0, returns ERR_IC.
                if (index < 0)
                {
                    smart.RFUninit(port);
                    console_msg = "failed : RF PCSC Get Reader Name failed";
                    return (uint)ERROR_CODE.ERR_IC;
                }

                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.RFConnect(x, index, ref btATR);
                }).Ret;

                if (iret != (uint)ERROR_CODE.SUCCESS)
                {
                    smart.RFUninit(port);
                }
            }

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            // The ATR is cached only after success; a failure keeps the previous cached value.
            device_session.SetCardAtr(btATR);

            string retATR = "";
            // Each of the 64 bytes becomes two hex digits and a space (e.g. "3B 8F 00 "), so
            // unused trailing bytes show as 00.
            for (int i = 0; i < btATR.Length; i++)
            {
                retATR += string.Format("{0:X02} ", btATR[i]);
            }
            func_result = retATR;

            console_msg = retATR;

            return iret;
        }

        /// <summary>
        /// Mirrors RFPowerOn. Network connections call RFPowerOff; other connections call RFUninit,
        /// undoing RFInit. The cached ATR is not cleared.
        /// </summary>
        public UInt32 RFPowerOff(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];
            
            if (IsConnectType(ConnectOption.NET))
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.RFPowerOff(x);
                }).Ret;
            }
            else
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.RFUninit(x);
                }).Ret;
            }

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Takes no request arguments and forwards the library's code; console_msg is set only on
        /// failure.
        /// </summary>
        public UInt32 ICHContact(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

            iret = smart.ICHContact();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Counterpart of ICHContact, with the same argument and error handling.
        /// </summary>
        public UInt32 ICHDiscontact(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

            iret = smart.ICHDiscontact();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Powers on the IC reader on a port (default 1). Network connections call ICPowerOn, which
        /// fills the ATR buffer. Other connections run ICInit then ICContact, which leave the
        /// buffer as 64 zero bytes. func_result is not set.
        /// </summary>
        public UInt32 ICPowerOn(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;

            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];
            byte[] btATR = new byte[64];
            if (IsConnectType(ConnectOption.NET))
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.ICPowerOn(x, ref btATR);
                }).Ret;
            }
            else
            {
                // An ICInit failure returns before ICContact is tried.
                iret = smart.ICInit();
                if (iret != (uint)ERROR_CODE.SUCCESS)
                {
                    console_msg = "failed : IC Init failed";
                    return iret;
                }

                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.ICContact(x);
                }).Ret;
            }

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            // The buffer is cached either way. On the non-network path it is all zero, which makes
            // a later ICGetATR read the ATR from the device.
            device_session.SetCardAtr(btATR);

            return iret;
        }

        /// <summary>
        /// Network connections call ICPowerOff; others call ICUninit, matching ICPowerOn's ICInit.
        /// </summary>
        public UInt32 ICPowerOff(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            if (IsConnectType(ConnectOption.NET))
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.ICPowerOff(x);
                }).Ret;
            }
            else
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.ICUninit(x);
                }).Ret;
            }

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Returns the card ATR as hex text from the device_session cache. It reads from the device
        /// (port default 1) only when the cache is all zero, and caches that result.
        /// </summary>
        public UInt32 ICGetATR(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;

           
            int argc = func_args.Count;
            int port = 1;


            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            // A cache filled by RFPowerOn or a network ICPowerOn is used as is, with no device
            // call and iret left at 0.
            byte[] btrcv = device_session.CardAtr;
            bool bZero = btrcv.All(bt => bt == 0);

            if (bZero)
            {
                iret = ExecuteWithDevFallback(port, x =>
                {
                    return smart.ICGetATR(x, ref btrcv);
                }).Ret;

                if (iret == (uint)ERROR_CODE.SUCCESS)
                {
                    device_session.SetCardAtr(btrcv);
                }
            }

            // On success the text is appended to any existing console_msg rather than replacing
            // it.
            if (iret == (uint)ERROR_CODE.SUCCESS)
                console_msg += "OK\n";
            else
                console_msg += $"Failed 0x{iret:X8}\n";

            string retATR = "";

            // For a 64-byte buffer, 62 bytes are printed. On failure console_msg becomes "failed"
            // and func_result is empty.
            if (iret == (uint)ERROR_CODE.SUCCESS)
            {
                // remove last 2 bytes
                for (int i = 0; i < btrcv.Length - 2; i++)
                {
                    retATR += string.Format("{0:X02} ", btrcv[i]);
                }

                console_msg += $"        Receive : {retATR}\n";
            }
            else
                console_msg = "failed";
            // return value
            func_result = retATR;
            return iret;
        }

        public UInt32 ICInit(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
          
            iret = smart.ICInit();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// The count is returned as decimal text, e.g. 2 gives "2".
        /// </summary>
        public UInt32 ICGetReaderCount(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
            
            int cnt = 0;
            iret = smart.ICGetReaderCount(ref cnt);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            console_msg = "IC reader count : " + cnt.ToString();
            func_result = cnt.ToString();

            return iret;
        }

        /// <summary>
        /// Reads the IC reader type index and name. The name goes to DeviceCtx.IcReader and
        /// func_result; the index appears only in console_msg.
        /// </summary>
        public UInt32 GetICReaderInfo(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
          
            int type = 0;
            string name = "";
            iret = smart.ICGetICReaderInfo(ref type, ref name);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            DeviceCtx.IcReader = name;
            
            console_msg = "index : " + type.ToString() + ", reader : " + name;
            func_result = name;

            return iret;
        }

        /// <summary>
        /// The SIM reader name is written to the same DeviceCtx.IcReader field, replacing any
        /// stored IC reader name.
        /// </summary>
        public UInt32 GetSIMReaderInfo(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
        
            int type = 0;
            string name = "";
            iret = smart.ICGetSIMReaderInfo(ref type, ref name);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            DeviceCtx.IcReader = name;
     
            console_msg = "index : " + type.ToString() + ", reader : " + name;
            func_result = name;

            return iret;
        }

        /// <summary>
        /// Contacts the chip on a port (default 1) without the ICInit that ICPowerOn runs first on
        /// non-network connections.
        /// </summary>
        public UInt32 ICContact(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            iret = ExecuteWithDevFallback(port, x =>
            {
                return smart.ICContact(x);
            }).Ret;

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Same call as ICPowerOff's non-network path, but made regardless of connection type.
        /// </summary>
        public UInt32 ICUninit(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
       
            int argc = func_args.Count;
            int port = 1;

            if (argc > 0 && func_args[0] != null)
                port = (int)func_args[0];

            iret = ExecuteWithDevFallback(port, x =>
            {
                return smart.ICUninit(x);
            }).Ret;

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// The cached ATR is reset only after a successful eject; a failed eject leaves it for
        /// ICGetATR.
        /// </summary>
        public UInt32 CardEjectBin(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            iret = smart.CardEjectBin();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }
            device_session.ResetCardAtr();

            return iret;
        }

        /// <summary>
        /// The remaining ribbon value is returned as decimal text.
        /// </summary>
        public UInt32 GetRibbonRemain(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            int remain = 0;
            UInt32 iret = 0;
            iret = smart.GetRibbonRemain(ref remain);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            func_result = remain.ToString();
            console_msg = "ribbon remain : " + remain.ToString();

            return iret;
        }

        public UInt32 AutoLaminate(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            iret = smart.AutoLaminate();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// As with CardEjectBin, the cached ATR is reset only when the call succeeds.
        /// </summary>
        public UInt32 CardOutBack(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
            iret = smart.CardOutBack();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }
            device_session.ResetCardAtr();

            return iret;
        }

        /// <summary>
        /// As with CardEjectBin, the cached ATR is reset only when the call succeeds.
        /// </summary>
        public UInt32 CardOutFront(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;
         
            iret = smart.CardOutFront();
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }
            device_session.ResetCardAtr();

            return iret;
        }

        /// <summary>
        /// Returns status as 16-digit hex. SMART81 and SMART81PLUS give two words joined by a
        /// space: {0x1, 0xFF} gives "0000000000000001 00000000000000FF". Other groups, SMART81H
        /// included, give one word.
        /// </summary>
        public UInt32 GetStatus(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
    
            switch (DeviceCtx.DeviceGroup)
            {
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    {
                        ulong[] status81 = new ulong[2];
                        iret = smart.GetStatus81(status81);
                        if (iret != (uint)ERROR_CODE.SUCCESS)
                        {
                            console_msg = "failed";
                            return iret;
                        }

                        func_result = string.Format("{0:X16}", status81[0]);
                        func_result += " ";
                        func_result += string.Format("{0:X16}", status81[1]);
                        break;
                    }
                default:
                    {
                        ulong status = 0;
                        iret = smart.GetStatus(ref status);
                        if (iret != (uint)ERROR_CODE.SUCCESS)
                        {
                            console_msg = "failed";
                            return iret;
                        }
                        func_result = string.Format("{0:X16}", status);
                        break;
                    }
            }
            console_msg = func_result;

            return iret;
        }

        /// <summary>
        /// Reads the extended status once and formats the part for DeviceCtx.DeviceGroup. Groups 81
        /// and 81H give ms/ef JSON; 32, 52 and 62 give ms1, ms2, ef1 and ef2; 81PLUS gives both key
        /// sets; any other group gives bare hex. Callers must know the group to parse func_result.
        /// </summary>
        public UInt32 GetX2Status(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
         
            CSC2.SMSTATX2 statX2 = new CSC2.SMSTATX2();
            iret = smart.GetX2Status(ref statX2);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            JsonObject responseBody = new JsonObject();

            switch (DeviceCtx.DeviceGroup)
            {
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                    responseBody["ms"] = string.Format("{0:X16}", statX2.s81.ms);
                    responseBody["ef"] = string.Format("{0:X16}", statX2.s81.ef);
                    func_result = JsonSerializer.Serialize(responseBody);
                    console_msg = JoinJsonValues(responseBody, ", ");

                    break;
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                    responseBody["ms1"] = string.Format("{0:X16}", statX2.s52.ms1);
                    responseBody["ms2"] = string.Format("{0:X16}", statX2.s52.ms2);
                    responseBody["ef1"] = string.Format("{0:X16}", statX2.s52.ef1);
                    responseBody["ef2"] = string.Format("{0:X16}", statX2.s52.ef2);
                    func_result = JsonSerializer.Serialize(responseBody);
                    console_msg = JoinJsonValues(responseBody, ", ");

                    break;
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    {
                        // Group 81PLUS makes a second call. Its two words fill both ms1/ef1 and
                        // ms/ef with the same values, while ms2/ef2 come from the s52 view of the
                        // first read.
                        ulong[] status81 = new ulong[2];
                        iret = smart.GetStatus81(status81);
                        if (iret != (uint)ERROR_CODE.SUCCESS)
                        {
                            console_msg = "failed : GetStatus81";
                            return iret;
                        }

                        responseBody["ms1"] = $"{status81[0]:X16}";
                        responseBody["ef1"] = $"{status81[1]:X16}";
                        responseBody["ms2"] = $"{statX2.s52.ms2:X16}";
                        responseBody["ef2"] = $"{statX2.s52.ef2:X16}";
                        responseBody["ms"] = $"{status81[0]:X16}";
                        responseBody["ef"] = $"{status81[1]:X16}";

                        func_result = System.Text.Json.JsonSerializer.Serialize(responseBody);
                        console_msg = JoinJsonValues(responseBody, ", ");

                        break;
                    }
                default:
                    // This is plain hex, not JSON, taken from the s51 view.
                    func_result = string.Format("{0:X16}", statX2.s51.status);
                    console_msg = func_result;
                    break;
            }

            return iret;
        }

        /// <summary>
        /// Returns the flipper status as 16-digit uppercase hex: 0x2A gives "000000000000002A".
        /// </summary>
        public UInt32 GetFlipStatus(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;

            ulong status = 0;
            iret = smart.GetFlipStatus(ref status);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            func_result = string.Format("{0:X16}", status);
            console_msg = func_result;

            return iret;
        }

        /// <summary>
        /// Same format as GetFlipStatus, for the value from GetLamiStatus.
        /// </summary>
        public UInt32 GetLamiStatus(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;

            ulong status = 0;
            iret = smart.GetLamiStatus(ref status);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            func_result = string.Format("{0:X16}", status);
            console_msg = func_result;

            return iret;
        }

        /// <summary>
        /// Same format as GetFlipStatus, for the value from GetBRStatus.
        /// </summary>
        public UInt32 GetBRStatus(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;

            ulong status = 0;
            iret = smart.GetBRStatus(ref status);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            func_result = string.Format("{0:X16}", status);
            console_msg = func_result;

            return iret;
        }

        /// <summary>
        /// Probes the device with a status read and reports "True" or "False" in func_result.
        /// </summary>
        public UInt32 IsOpened(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
            bool val = false;

            CSC2.SMSTATX2 statusX2 = new CSC2.SMSTATX2();
            iret = smart.GetStatus(ref statusX2);

            // These four codes close the device, set it to Faulted and return "False" with that
            // code, whatever the recorded state said.
            if (iret == (uint)ERROR_CODE.ERR_PORT_INIT_IO || iret == (uint)ERROR_CODE.ERR_DEVICE_NOT_OPEN ||
                iret == (uint)ERROR_CODE.ERR_PORT_RW || iret == (uint)ERROR_CODE.ERR_DEVICE_NOT_CONNECTED)
            {
                smart.DCLCloseDevice();
                SetDeviceState(DeviceState.Faulted);
                console_msg = "printer is closed!";
                func_result = val.ToString();
                return iret;
            }
            
            // Other codes leave the answer to IsDeviceOpened. A non-success code still fills
            // func_result but replaces the console text and returns the code.
            val = IsDeviceOpened();
            console_msg = (val == true) ? "printer is open!" : "printer is closed!";
            func_result = val.ToString();

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "Get Status failed";
                return iret;
            }

            return iret;
        }

        public UInt32 Reboot(JsonArray func_args, ref string console_msg)
        {
            UInt32 iret = 0;

            iret = smart.Reboot();

            // Done before checking iret, so the device is marked Closed and the net server
            // Disconnected even when the reboot call fails.
            SetDeviceState(DeviceState.Closed);
            device_session.NetServerState = NetServerState.Disconnected;

            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            return iret;
        }

        /// <summary>
        /// Reads one integer configuration value by key (14 when none is given) and returns it as
        /// decimal text in func_result and console_msg.
        /// </summary>
        public UInt32 GetConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            UInt32 iret = 0;
            int argc = func_args.Count;
            int val = 0;
            int key = 14;

            if (argc > 0 && func_args[0] != null)
                key = (int)func_args[0];

            iret = smart.GetConfig(key, ref val);
            if (iret != (uint)ERROR_CODE.SUCCESS)
            {
                console_msg = "failed";
                return iret;
            }

            func_result = val.ToString();
            console_msg = func_result;

            return iret;
        }
    }
}

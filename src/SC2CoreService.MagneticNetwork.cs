/*
 * Each public handler here takes positional arguments from a JsonArray, turns them into typed
 * values with built-in defaults, calls the matching method on the shared `smart` object, and
 * returns that call's uint result code. On failure a handler puts a short message in `console_msg`
 * and returns the code unchanged, and a few handlers also put a JSON text in `func_result`. The
 * handlers cover magnetic stripe buffers and read/write actions, network-side configuration, users
 * and firmware upgrade, and printer lock and unlock with retries. Helpers at the end branch on
 * `DeviceCtx.DeviceGroup` and the RF reader name to pick print-side labels, status calls and RF
 * command bytes. Credentialed network calls close any open net session first, while the cloud and
 * Ethernet handlers open one if it is missing.
 */
using System;
using System.IO;
using SC2;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Text.Json.Nodes;
using static SC2.CSC2;

namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
        /* specific interface */
        public uint MagSetAllBuffer(JsonArray func_args, ref string console_msg)
        {
            // Takes up to eight positional arguments in pairs, a flag followed by that track's
            // data: tracks 1, 2 and 3, then the JIS track. It writes all buffers in one call and
            // then runs a short read-back loop. Tracks 1 to 3 default to enabled with empty data,
            // and the JIS track defaults to disabled.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            bool use_track1 = true;
            string track1 = "";
            bool use_track2 = true;
            string track2 = "";
            bool use_track3 = true;
            string track3 = "";
            bool use_track_jis = false;
            string track_jis = "";

            // Each argument is read only when its index exists and its node is not JSON null, so a
            // short array or an explicit null keeps the default. A node of the wrong JSON kind
            // makes the explicit cast throw instead of falling back.
            if (func_arg_count > 0 && func_args[0] != null)
            {
                use_track1 = (bool)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                track1 = (string)func_args[1];
            }

            if (func_arg_count > 2 && func_args[2] != null)
            {
                use_track2 = (bool)func_args[2];
            }

            if (func_arg_count > 3 && func_args[3] != null)
            {
                track2 = (string)func_args[3];
            }

            if (func_arg_count > 4 && func_args[4] != null)
            {
                use_track3 = (bool)func_args[4];
            }

            if (func_arg_count > 5 && func_args[5] != null)
            {
                track3 = (string)func_args[5];
            }

            if (func_arg_count > 6 && func_args[6] != null)
            {
                use_track_jis = (bool)func_args[6];
            }

            if (func_arg_count > 7 && func_args[7] != null)
            {
                track_jis = (string)func_args[7];
            }

            // The flags are passed next to their data, so a track with its flag set to false is
            // sent with whatever string it holds but marked unused.
            result = smart.MagSetAllBuffer(use_track1, track1, use_track2, track2, use_track3, track3, use_track_jis, track_jis);
            if (result != RC.SUCCESS)
            {
                // On the SMART52 group a write timeout is turned into success with the message
                // "Timeout occured", and the read-back loop is skipped. Any other failure, or a
                // timeout on another group, returns the device code with "failed".
                if (DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART52 && result == ErrorCode.SM_F_WAITTIMEOUT)
                {
                    console_msg = "Timeout occured";
                    return RC.SUCCESS;
                }
                else
                {
                    console_msg = "failed";
                    return result;
                }
            }

            // read_lengths has four slots, one for each track in the order tracks 1, 2, 3 and JIS,
            // and it is handed by ref to every read-back pass.
            int[] read_lengths = new int[4];
            int verify_count = 3;
            int delay_ms = 50;

            // Three passes run, and each successful pass sleeps 50 ms, so a clean run adds at
            // least 150 ms after the write. The first failing pass returns its code with "verify
            // failed" and skips the remaining passes.
            for (int i = 0; i < verify_count; i++)
            {
                // The read-back writes into the same track variables through ref, so the values
                // sent above are overwritten. Only the return code is checked; the read-back
                // contents and read_lengths are not compared.
                result = smart.MagGetAllBuffer(use_track1, ref track1, use_track2, ref track2, use_track3, ref track3, use_track_jis, ref track_jis, ref read_lengths);
                if (result != RC.SUCCESS)
                {
                    console_msg = "verify failed";
                    return result;
                }
                Thread.Sleep(delay_ms);
            }

            // Reaching this line means every pass succeeded, so this is the last read-back's
            // success code and `console_msg` is left untouched.
            return result;
        }

        public uint MagReadAction(JsonArray func_args, ref string console_msg)
        {
            // Takes one optional argument, the track selector byte, and passes it straight to the
            // device read action. Only a non-success code sets `console_msg`.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            byte track_no = 0x7; // 남아 있는 모든 트랙에 반영, All on by default (you can remove a previous track)
            if (func_arg_count > 0 && func_args[0] != null)
            {
                // The cast reads the JSON number as a byte, so a caller value replaces the 0x7
                // default completely rather than being combined with it.
                track_no = (byte)func_args[0];
            }

            result = smart.MagReadAction(track_no);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint MagReadAction2(JsonArray func_args, ref string console_msg)
        {
            // Like MagReadAction, but it also passes an int option from the second argument, which
            // defaults to 0 and is forwarded without any range check.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            byte track_no = 0x7; // 남아 있는 모든 트랙에 반영, All on by default (you can remove a previous track)
            int opt = 0;
            if (func_arg_count > 0 && func_args[0] != null)
            {
                track_no = (byte)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                opt = (int)func_args[1];
            }

            result = smart.MagReadAction2(track_no, opt);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint MagWriteAction(JsonArray func_args, ref string console_msg)
        {
            // Takes the track selector byte and a boolean force flag, which defaults to false, and
            // forwards both to the device write action.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            byte track_no = 0x7; // 남아 있는 모든 트랙에 반영, All on by default (you can remove a previous track)
            bool force = false;
            if (func_arg_count > 0 && func_args[0] != null)
            {
                track_no = (byte)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                force = (bool)func_args[1];
            }
            
            result = smart.MagWriteAction(track_no, force);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint MagWriteAction2(JsonArray func_args, ref string console_msg)
        {
            // Takes up to five positional arguments: the track selector, an int force value and
            // three density limits. The limits default to 210, 75 and 210, and each one can be
            // overridden on its own by giving its position, with null for earlier ones to keep
            // their defaults.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            byte track_no = 0x7; // 남아 있는 모든 트랙에 반영, All on by default (you can remove a previous track)
            int force = 0;
            int max_oper_density = 210;    // oper 밀도
            int min_oper_density_hico = 75;  // 최소 oper 밀도: hico 전용
            int max_oper_density_loco = 210; // 최대 oper 밀도 : loco 전용
            if (func_arg_count > 0 && func_args[0] != null)
            {
                track_no = (byte)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                force = (int)func_args[1];
            }

            if (func_arg_count > 2 && func_args[2] != null)
            {
                max_oper_density = (int)func_args[2];
            }

            if (func_arg_count > 3 && func_args[3] != null)
            {
                min_oper_density_hico = (int)func_args[3];
            }

            if (func_arg_count > 4 && func_args[4] != null)
            {
                max_oper_density_loco = (int)func_args[4];
            }

            // The argument order here must match the order of the positional arguments: selector,
            // force, max density, hico minimum, loco maximum.
            result = smart.MagWriteAction2(track_no, force, max_oper_density, min_oper_density_hico, max_oper_density_loco);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }


        public uint NetGetSysConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            // Reads the system configuration over the network using the session's stored id and
            // password, and returns it as JSON tagged with version 2.
            uint result = RC.SUCCESS;

            // A null stored id or password falls back to "admin". An empty string is kept as it
            // is, because `??` only replaces null.
            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";

            // An open net session is closed before the credentialed call. If the close fails, the
            // handler returns that code with a distinct message and never sends the config
            // request.
            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT sysConfig = new();

            // The struct is created empty and filled in place by ref. On failure it is dropped and
            // `func_result` keeps its incoming value.
            result = smart.NetGetSysConfig(id, password, ref sysConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // The struct is serialized, then parsed back into a JsonObject so a "version" member
            // can be added. `func_result` gets the complete JSON object, and `console_msg` gets
            // only the joined values inside brackets.
            JsonObject serial = (JsonObject)JsonNode.Parse(JsonSerializer.Serialize(sysConfig))!;
            serial["version"] = 2;
            func_result = serial.ToJsonString();
            console_msg = "["+ JoinJsonValues(serial, ", ") + " ]";
            return result;
        }

        public uint NetSetSysConfig(JsonArray func_args, ref string console_msg)
        {
            // Writes a system configuration built from the arguments, using the same credential
            // fallback and the same closing of an open session as NetGetSysConfig.
            uint result = RC.SUCCESS;

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            // The first argument is dropped and everything after it is handed to the serializer to
            // build the struct. Cloning first keeps the caller's array intact. An empty array
            // makes RemoveAt throw.
            JsonArray newFuncArgs = (JsonArray)func_args.DeepClone();
            newFuncArgs.RemoveAt(0);

            SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT sysConfig = JsonSerializer.Deserialize<SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT>(newFuncArgs)!;

            result = smart.NetSetSysConfig(id, password, sysConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetSvcConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {

            // Reads the service configuration, returned as JSON tagged with version 2. It is
            // refused on USB and USB-network connections before any credentials or session
            // handling.
            uint result = RC.SUCCESS;

           
            // The check runs before the session is touched, so a refused call leaves an open net
            // session open.
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return AdditionalError.SM_F_NETGETSVCCFGERROR;
            }

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT svcConfig = new();

            result = smart.NetGetSvcConfig(id, password, ref svcConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            JsonObject serial = (JsonObject)JsonNode.Parse(JsonSerializer.Serialize(svcConfig))!;
            serial["version"] = 2;
            func_result = serial.ToJsonString();
            console_msg = "[" + JoinJsonValues(serial, ", ") + " ]";
            return result;
        }

        public uint NetSetSvcConfig(JsonArray func_args, ref string console_msg)
        {
            // Writes a service configuration. It follows the same path as NetSetSysConfig after
            // the USB guard, and the guard returns its own set-specific error code.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return AdditionalError.SM_F_NETSETSVCCFGERROR;
            }

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";
            
            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            JsonArray newFuncArgs = (JsonArray)func_args.DeepClone();
            newFuncArgs.RemoveAt(0);

            SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT svcConfig = JsonSerializer.Deserialize<SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT>(newFuncArgs)!;

            result = smart.NetSetSvcConfig(id, password, svcConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetOCPConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {

            // Reads the OCP configuration, returned as JSON tagged with version 3. The USB guard
            // returns a fixed numeric code, and the set variant uses a different one.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000307;
            }

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";
            
            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            SmartComm2.SMART_OCP_CONFIG_VER3_ALT ocpConfig = new();

            result = smart.NetGetOcpConfig(id, password, ref ocpConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            JsonObject serial = (JsonObject)JsonNode.Parse(JsonSerializer.Serialize(ocpConfig))!;
            serial["version"] = 3;
            func_result = serial.ToJsonString();
            console_msg = "[" + JoinJsonValues(serial, ", ") + " ]";
            return result;
        }

        public uint NetSetOCPConfig(JsonArray func_args, ref string console_msg)
        {
            // Writes an OCP configuration built from the arguments after the first, using the same
            // guard, credential fallback and session close as the other set handlers.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000308;
            }

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";
            
            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            JsonArray newFuncArgs = (JsonArray)func_args.DeepClone();
            newFuncArgs.RemoveAt(0);
            SmartComm2.SMART_OCP_CONFIG_VER3_ALT ocpConfig = JsonSerializer.Deserialize<SmartComm2.SMART_OCP_CONFIG_VER3_ALT>(newFuncArgs)!;

            result = smart.NetSetOcpConfig(id, password, ocpConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetSotiConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {

            // Reads the SOTI configuration, returned as JSON tagged with version 1, behind the
            // same USB guard and session close as the OCP handler.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000307;
            }

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";
            
            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            SmartComm2.SMART_SOTI_CONFIG_VER1 sotiConfig = new();

            result = smart.NetGetSotiConfig(id, password, ref sotiConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            JsonObject serial = (JsonObject)JsonNode.Parse(JsonSerializer.Serialize(sotiConfig))!;
            serial["version"] = 1;
            func_result = serial.ToJsonString();
            console_msg = "[" + JoinJsonValues(serial, ", ") + " ]";
            return result;
        }

        public uint NetSetSotiConfig(JsonArray func_args, ref string console_msg)
        {
            // Writes a SOTI configuration. Here the credentials are resolved before the USB guard,
            // and the device call is made without first checking or closing the net session.
            uint result = RC.SUCCESS;

            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";

            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000308;
            }

            JsonArray newFuncArgs = (JsonArray)func_args.DeepClone();
            newFuncArgs.RemoveAt(0);

            SmartComm2.SMART_SOTI_CONFIG_VER1 sotiConfig = JsonSerializer.Deserialize<SmartComm2.SMART_SOTI_CONFIG_VER1>(newFuncArgs)!;

            result = smart.NetSetSotiConfig(id, password, sotiConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetCloudConfig(JsonArray func_args, ref string func_result, ref string console_msg)
        {

            // Reads the cloud configuration without credentials. Instead of closing a session, it
            // opens one when none is open, because the device call relies on the session and takes
            // no id or password.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000307;
            }

            if (IsNetServerDisconnected())
            {
                // The connect call passes null for both arguments. Its result is overwritten by
                // the config call below before anyone looks at it.
                result = ConnectNetServer(null, null);
            }
           
            SmartComm2.SMART_CLOUD_CONFIG cloudConfig = new();

            result = smart.NetGetCloudConfig(ref cloudConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // No "version" member is added, so the cloud JSON has only the serialized struct
            // fields.
            JsonObject serial = (JsonObject) JsonNode.Parse(JsonSerializer.Serialize(cloudConfig))!;

            func_result = serial.ToJsonString();
            console_msg = "[" + JoinJsonValues(serial, ", ") + " ]";
            return result;
        }

        public uint NetSetCloudConfig(JsonArray func_args, ref string console_msg)
        {
            // Writes the cloud configuration. Unlike the other set handlers, the whole argument
            // array, including its first element, is handed to the serializer.
            uint result = RC.SUCCESS;

           
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return 0x80000308;
            }

            if (IsNetServerDisconnected())
            {
                result = ConnectNetServer(null, null);
            }

            SmartComm2.SMART_CLOUD_CONFIG cloudConfig = JsonSerializer.Deserialize<SmartComm2.SMART_CLOUD_CONFIG>((JsonArray)func_args.DeepClone())!;

            result = smart.NetSetCloudConfig(cloudConfig);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetUserList(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            // Lists network users with the stored credentials, after the USB guard and closing any
            // open session.
            uint result = RC.SUCCESS;

            
            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";
            
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET))
            {
                console_msg = "not allowed for usb connection";
                return AdditionalError.SM_F_NETLISTUSERERROR;
            }

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            String userList = "";

            result = smart.NetGetUserList(id, password, ref userList);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // The raw list is split on newlines with empty entries removed. For example "a\nb\n"
            // becomes ["a","b"], `func_result` becomes ["a","b"], and `console_msg` becomes "[ "
            // plus the values joined with ", " plus " ]". An empty list gives [].
            string[] userArray = userList.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            func_result = JsonSerializer.Serialize(userArray);
            console_msg = "[ "+ JoinValues(userArray, x=>x, ", ") + " ]";
            return result;
        }

        public uint NetAddUser(JsonArray func_args, ref string console_msg)
        {
            // Adds a network user. The first two arguments are the new account and its password,
            // both defaulting to "user". The admin credentials used to authorize the call come
            // from the session, not from the arguments.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            string account = "user";
            string password = "user";
            if (func_arg_count > 0 && func_args[0] != null)
            {
                account = (string)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                password = (string)func_args[1];
            }

            string id = device_session.NetId ?? "admin";
            string net_password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            // The call takes the authorizing credential pair first and then the account being
            // created.
            result = smart.NetAddUser(id, net_password, account, password);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetDeleteUser(JsonArray func_args, ref string console_msg)
        {
            // Deletes the account named by the first argument, which defaults to "user",
            // authorized with the session credentials after any open session is closed.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            string account = "user";
            if (func_arg_count > 0 && func_args[0] != null)
            {
                account = (string)func_args[0];
            }

            string id = device_session.NetId ?? "admin";
            string net_password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            result = smart.NetDeleteUser(id, net_password, account);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetVersion(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            // Returns the network OS and patch version strings as a JSON object with "os" and "fs"
            // members.
            uint result = RC.SUCCESS;


            string id = device_session.NetId ?? "admin";
            string password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            // For SMART30 and SMART50 no device query is made. A fixed object holding the literal
            // strings "os" and "fs" is returned with success. Any open session has already been
            // closed by this point.
            if (DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART30 || DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART50)
            {
                JsonObject placeholder = new()
                {
                    ["os"] = "os",
                    ["fs"] = "fs"
                };

                func_result = JsonSerializer.Serialize(placeholder);
                console_msg = "[ " + JoinJsonValues(placeholder, ", ") + " ]";
                return result;
            }

            String prod_word = "";
            String patch_word = "";

            result = smart.NetGetVersion(id, password, ref prod_word, ref patch_word);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // The two strings filled by ref become the values of "os" and "fs" in that order.
            JsonObject version = new()
            {
                ["os"] = prod_word,
                ["fs"] = patch_word
            };

            func_result = JsonSerializer.Serialize(version);
            console_msg = "[ " + JoinJsonValues(version, ", ") + " ]";
            return result;
        }

        public uint NetChangePassword(JsonArray func_args, ref string console_msg)
        {
            // Changes the password of the account given in the first argument to the second
            // argument, both defaulting to "user", authorized with the stored session credentials.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            string account = "user";
            string password = "user";
            if (func_arg_count > 0 && func_args[0] != null)
            {
                account = (string)func_args[0];
            }

            if (func_arg_count > 1 && func_args[1] != null)
            {
                password = (string)func_args[1];
            }

            string id = device_session.NetId ?? "admin";
            string net_password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                result = CloseNetServer();
                if (result != RC.SUCCESS)
                {
                    console_msg = "failed : net close failed";
                    return result;
                }
            }

            result = smart.NetChangePassword(id, net_password, account, password);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetConnect(JsonArray func_args, ref string console_msg)
        {
            // Opens a net session using the first argument as the password, which is an empty
            // string when absent.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            string password = "";
            if (func_arg_count > 0 && func_args[0] != null)
            {
                password = (string)func_args[0];
            }

            // Returns success at once if a session is already open, and the password argument is
            // ignored.
            if (IsNetServerConnected())
            {
                console_msg = "already connected";
                return result;
            }

            // For SMART30 and SMART50 this returns success without connecting and without setting
            // any message.
            if (DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART30 || DeviceCtx.DeviceGroup == SMART_DEVGROUP.GROUP_SMART50)
            {
                return result;
            }

            // The password argument is passed as given and the second argument is null. A
            // non-success code is returned with "failed".
            result = ConnectNetServer(password, null);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetClose(JsonArray func_args, ref string console_msg)
        {
            // Closes the net session whatever its state and ignores the arguments. Only a failing
            // close sets a message.
            uint result = RC.SUCCESS;


            result = CloseNetServer();
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public uint NetGetEthernet(JsonArray func_args, ref string func_result, ref string console_msg)
        {
            // Returns the device's current Ethernet address string, opening a net session first
            // when none is open.
            uint result = RC.SUCCESS;

            string currentIp = "";


            if (IsNetServerConnected() == false)
            {
                result = ConnectNetServer(null, null);
            }

            if(result != RC.SUCCESS)
            {
                console_msg = "failed : net connect";
                return result;

            }

            result = smart.NetGetEthernet(ref currentIp);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // The address string is stored as it is, not JSON-encoded like the other handlers'
            // results, and `console_msg` is left unchanged on success.
            func_result = currentIp;

            return result;
        }

        /* @param
         * argument[0] : file data or file path
         */
        public uint NetUpgrade(JsonArray func_args, ref string console_msg)
        {
            // The first argument is either a file path or file content as base64 text. Content is
            // written to a temporary file first, so the device upgrade call always receives a
            // path, and the device is rebooted after a successful upgrade.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            // The temporary file name is fixed, so every content upload overwrites the same file
            // in the user's temp folder.
            string tempPath = Path.Combine(Path.GetTempPath(), "tmp.bin");
            string binary = "";

            if (func_arg_count > 0 && func_args[0] != null)
            {
                binary = (string)func_args[0];
            }

            binary = binary.Trim();
            // Surrounding whitespace is trimmed before the path test, so a path with leading
            // spaces is still recognized.
            if (IsFilePath(binary) == false)
            {
                // Everything up to and including the first comma is dropped. For example
                // "xyz,QUJD" becomes "QUJD", so a prefixed payload can be sent as it is. Text
                // without a comma is decoded whole.
                int commaIndex = binary.IndexOf(',');
                if (commaIndex >= 0)
                {
                    binary = binary.Substring(commaIndex + 1);
                }

                try
                {
                    byte[] binaryBytes;
                    // A decode failure or a write failure lands in the catch block and returns the
                    // invalid-parameter code. `console_msg` then carries the exception text.
                    binaryBytes = Convert.FromBase64String(binary);
                    File.WriteAllBytes(tempPath, binaryBytes);
                    binary = tempPath;
                }
                catch (Exception e)
                {
                    console_msg = "failed : file write exception" + e.Message;
                    return ErrorCode.SM_F_INVALIDPARAM;
                }
            }

            // Only the password gets the "admin" fallback. The id is read straight from the
            // session below.
            string password = device_session.NetPassword ?? "admin";

            if (IsNetServerDisconnected() == false)
            {
                CloseNetServer();
            }

            // The device description, id, password and the file path, either the one passed in or
            // the temporary file, are passed in that order.
            result = smart.NetUpgrade(DeviceCtx.DeviceDescription, device_session.NetId, password, binary);
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            // The reboot runs only after a successful upgrade. Its own failure code is returned
            // with "failed".
            result = smart.Reboot();
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }
            return result;
        }

        public uint LockPrinter(JsonArray func_args, ref string console_msg)
        {
            // Locks the printer with the id from the first argument, which defaults to an empty
            // string, retrying once on failure.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            String id_nw = "";

            if (func_arg_count > 0 && func_args[0] != null)
            {
                id_nw = (String)func_args[0];
            }
            int count = 2;
            int retry_delay_msec = 100;

            // At most two attempts are made, and each failed attempt is followed by a 100 ms
            // sleep. The first success returns at once. If both attempts fail, about 200 ms pass
            // before the second attempt's code is returned.
            for (int i = 0; i < count; i++)
            {
                result = smart.LockPrinter2(id_nw);
                if (result == RC.SUCCESS)
                    return result;
                System.Threading.Thread.Sleep(retry_delay_msec);
            }

            // Reaching this point means every attempt failed, so the branch always sets "failed".
            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }
            return result;
        }

        public uint UnlockPrinter(JsonArray func_args, ref string console_msg)
        {
            // Mirrors LockPrinter with the unlock call: the same id argument, two attempts and a
            // 100 ms pause after each failure.
            uint result = RC.SUCCESS;

            var func_arg_count = func_args.Count;
            string id_nw = "";

            if (func_arg_count > 0 && func_args[0] != null)
            {
                id_nw = (String)func_args[0];
            }
            int count = 2;
            int retry_delay_msec = 100;

            for (int i = 0; i < count; i++)
            {
                result = smart.UnlockPrinter2(id_nw);
                if (result == RC.SUCCESS)
                    return result;
                System.Threading.Thread.Sleep(retry_delay_msec);
            }

            if (result != RC.SUCCESS)
            {
                console_msg = "failed";
                return result;
            }

            return result;
        }

        public string GetPrintSideWithDevGroup(int print_side)
        {
            // Builds a label from the device group family and a side code. For SMART30 and SMART50
            // the parameter is ignored and the stored DeviceCtx.PrintSide is used instead. The
            // other families read the parameter.
            switch (DeviceCtx.DeviceGroup)
            {
                case SMART_DEVGROUP.GROUP_SMART30:
                case SMART_DEVGROUP.GROUP_SMART50:
                    // In this family 0 means front and 1 means both. Any other stored value gives
                    // "50 unknown".
                    if (DeviceCtx.PrintSide == 0)
                    {
                        return "50 front";
                    }
                    else if (DeviceCtx.PrintSide == 1)
                    {
                        return "50 both";
                    }
                    else
                    {
                        return "50 unknown";
                    }

                case SMART_DEVGROUP.GROUP_SMART31:
                case SMART_DEVGROUP.GROUP_SMART51:
                    // From here on, 0 means front and 2 means both, so print_side 1 on a SMART51
                    // gives "51 unknown".
                    if (print_side == 0)
                    {
                        return "51 front";
                    }

                    if (print_side == 2)
                    {
                        return "51 both";
                    }

                    return "51 unknown";

                case SMART_DEVGROUP.GROUP_SMART32:
                case SMART_DEVGROUP.GROUP_SMART52:
                case SMART_DEVGROUP.GROUP_SMART62:
                    if (print_side == 0)
                    {
                        return "52 front";
                    }

                    if (print_side == 2)
                    {
                        return "52 both";
                    }

                    return "52 unknown";

                case SMART_DEVGROUP.GROUP_SMART81:
                case SMART_DEVGROUP.GROUP_SMART81H:
                case SMART_DEVGROUP.GROUP_SMART81PLUS:
                    if (print_side == 0)
                    {
                        return "81 front";
                    }

                    if (print_side == 2)
                    {
                        return "81 both";
                    }

                    return "81 unknown";

                // Groups not listed above get "model unknown" whatever print_side holds.
                default:
                    return "model unknown";
            }
        }

        public object GetStatus()
        {
            // Returns a boxed value whose type depends on the device group. It is a single ulong
            // for the SMART30, SMART50, SMART31 and SMART51 groups and the default case, an
            // SMSTATX2 struct for SMART32, SMART52 and SMART62, and the two-element ulong array
            // for the SMART81 family. Callers must check the runtime type before using it.
            ulong[] result = new ulong[2];
            CSC2.SMSTATX2 x2_status = new CSC2.SMSTATX2();

            switch (DeviceCtx.DeviceGroup)
            {
                case SMART_DEVGROUP.GROUP_SMART30:
                case SMART_DEVGROUP.GROUP_SMART50:
                    smart.GetStatus(ref result[0]);
                    return result[0];

                case SMART_DEVGROUP.GROUP_SMART31:
                case SMART_DEVGROUP.GROUP_SMART51:
                    smart.GetStatus(ref result[0]);
                    return result[0];

                case SMART_DEVGROUP.GROUP_SMART32:
                case SMART_DEVGROUP.GROUP_SMART52:
                case SMART_DEVGROUP.GROUP_SMART62:
                    smart.GetX2Status(ref x2_status);
                    return x2_status;
                case SMART_DEVGROUP.GROUP_SMART81:
                case SMART_DEVGROUP.GROUP_SMART81H:
                case SMART_DEVGROUP.GROUP_SMART81PLUS:
                    // The SMART81 call receives the whole two-element array rather than one
                    // element by ref, and the same array object is returned.
                    smart.GetStatus81(result);
                    return result;

                default:
                    smart.GetStatus(ref result[0]);
                    return result[0];
            }
        }

        public bool IsRFReadOrWrite(byte[] cmd)
        {
            // Classifies an RF command by its first two bytes only, so `cmd` must hold at least
            // two bytes or the indexing throws. By default one of two fixed byte pairs counts as a
            // read or write.
            var isReadOrWrite_1 = (cmd[0] == 0xFF) && (cmd[1] == 0xB0);
            var isReadOrWrite_2 = (cmd[0] == 0xFF) && (cmd[1] == 0xD6);

            // With a DUALi reader and a card whose ATR is classified as MIFARE, the two default
            // pairs are replaced by a different pair of byte patterns, so a command starting with
            // the default bytes is then not matched.
            if (IsDUALi(DeviceCtx.RfReader) && CheckCardType(device_session.CardAtr, DeviceCtx.RfReader) == RFType.MIFARE)
            {
                isReadOrWrite_1 = (cmd[0] == 0xFD) && (cmd[1] == 0x35);
                isReadOrWrite_2 = (cmd[0] == 0xFD) && (cmd[1] == 0x37);
            }

            return isReadOrWrite_1 || isReadOrWrite_2;
        }

        protected bool IsDUALi(string readername)
        {
            // A null or empty reader name is never DUALi. Otherwise it is a substring match
            // against either of the two reader name constants.
            if (string.IsNullOrEmpty(readername))
                return false;

            return readername.Contains(DUALI_READER_1) || readername.Contains(NEW_DUALI_READER_2);
        }


        public uint RFKeyAuthProcess(int dev, byte slot, byte block)
        {
            // Sends a key-load command and then, only if it succeeds, an authentication command
            // for `block`. Both go through smart.RFTransmit and reuse the same response buffer.
            uint result = RC.SUCCESS;
            byte[] resp;

            resp = new byte[1];

            byte[] keyload_cmd = new byte[] { 0xFF, 0x82, 0x20, slot, 0x06, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            byte[] keyload_cmd_dualI = new byte[] { 0xFD, 0x2F, 0x00, slot, 0x06, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            // The DUALi variant has byte 3 forced to zero after construction, so on a DUALi reader
            // the `slot` argument has no effect. The non-DUALi command keeps `slot` at index 3.
            keyload_cmd_dualI[3] = 0x00;

            // The reader name is checked again on each call, not cached. A failing key load
            // returns its code and skips authentication.
            if (IsDUALi(DeviceCtx.RfReader))
            {
                result = smart.RFTransmit(dev, keyload_cmd_dualI, ref resp);
            }
            else
            {
                result = smart.RFTransmit(dev, keyload_cmd, ref resp);
            }

            if (result == RC.SUCCESS)
            {
                // The same authentication bytes are sent to both reader kinds, with `block` placed
                // at index 7.
                byte[] authcmd = new byte[] { 0xFF, 0x86, 0x00, 0x00, 0x05, 0x01, 0x00, block, 0x60, 0x00 };
                result = smart.RFTransmit(dev, authcmd, ref resp);
                // For non-DUALi readers the authentication result is replaced with success, so
                // only the key-load outcome decides the return value. For DUALi readers the
                // authentication code is returned as it is.
                if (!IsDUALi(DeviceCtx.RfReader))
                {
                    result = RC.SUCCESS;
                }
            }

            return result;
        }
    }
}

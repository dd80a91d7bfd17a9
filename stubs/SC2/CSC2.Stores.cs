// Stand-in for the printer maker's device SDK (namespace SC2) and for the printer behind it.
// Not the maker's code: written from the callers in src/. This file: the printer's stores, which
// read back what was written (issue counts, device parameters, passwords, locks, network configs
// and users), plus raw commands and firmware writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace SC2
{
    public partial class CSC2
    {
        private const uint E_AUTH = 0x80000300;        // network authentication failed
        private const uint E_ADD_USER = 0x8000030A;
        private const uint E_DEL_USER = 0x8000030B;
        private const uint E_PASSWD_USER = 0x8000030C;
        private const uint E_UPGRADE = 0x80000304;
        private const uint E_UNLOCK = 0x8000020D;
        private const uint E_LOCK = 0x8000020E;
        private const uint E_WRONG_PW = 0x80000410;

        private sealed class Stores
        {
            public readonly byte[] UserIssue = new byte[1024];
            public readonly byte[] FactIssue = new byte[1024];
            public readonly byte[] DevParam = new byte[1024];
            public readonly byte[] DevExParam = new byte[1024];
            public readonly Dictionary<int, byte[]> DevParam2 = new Dictionary<int, byte[]>();
            public string Password = "", UserPassword = "";
            public string LockedBy;
            public long FirmwareBytes;
            public readonly List<byte[]> Sent = new List<byte[]>();
            /// <summary>
            /// The store starts with one account whose password equals its name. That account is
            /// the only one NetDeleteUser refuses to remove.
            /// </summary>
            public readonly Dictionary<string, string> Users = new Dictionary<string, string> { { "admin", "admin" } };
            public SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT Sys = new SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT
            {
                b_on_dhcp = 0, ip = new byte[] { 192, 168, 0, 100 }, mask = new byte[] { 255, 255, 255, 0 }, gw = new byte[] { 192, 168, 0, 1 },
                wifi_essid = new byte[32], wifi_key = new byte[32], wifi_ip = new byte[4], wifi_mask = new byte[4], wifi_gw = new byte[4],
                wifi_user = new byte[16], eth_user = new byte[16], eth_password = new byte[32],
            };
            public SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT Svc = new SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT
            {
                b_on_usb_spool = 1, b_on_net_spool = 1, b_on_net_sdk = 1, net_spool_port = 9100, net_spool_timeout = 60,
                net_sdk_port = 7000, net_sdk_timeout = 30000, v3_id = new byte[16], v3_pw = new byte[16], v3_key = new byte[16],
            };
            public SmartComm2.SMART_OCP_CONFIG_VER3_ALT Ocp = new SmartComm2.SMART_OCP_CONFIG_VER3_ALT
            {
                net_ocp_port = 7001, net_ocp_timeout = 60, net_lpd_port = 515, net_lpd_timeout = 60,
            };
            public SmartComm2.SMART_CLOUD_CONFIG Cloud = new SmartComm2.SMART_CLOUD_CONFIG
            {
                host = new byte[32], tunnel_port = 11120, report_port = 11121, report_period = 60,
                printer_id = new byte[32], password = new byte[32],
            };
            public SmartComm2.SMART_SOTI_CONFIG_VER1 Soti = new SmartComm2.SMART_SOTI_CONFIG_VER1
            {
                host = new byte[32], port = 8883, tenant_id = new byte[32], user_name = new byte[32], password = new byte[32],
                fs_ca_cert = new byte[32], mqtt_ca_cert = new byte[32], client_cert = new byte[32], client_key = new byte[32],
                client_key_password = new byte[32],
            };
            public SmartComm2.SMART_CERTIFICATE_CONFIG? Cert;

            public Stores()
            {
                // Slot type 0 holds the head resistance (word 136) and the unlock key (words 148-151).
                var slot0 = Slot(0);
                new byte[] { 0x12, 0x34, 0x00, 0x00 }.CopyTo(slot0, 136 * 4);
                for (int i = 0; i < 16; i++) slot0[148 * 4 + i] = (byte)(i + 1);
            }

            /// <summary>DevParam2 memory of one data type: 1024 words.</summary>
            public byte[] Slot(int type)
            {
                if (!DevParam2.TryGetValue(type, out var slot)) DevParam2[type] = slot = new byte[4096];
                return slot;
            }
        }

        private static readonly Stores S = new Stores();

        /// <summary>Reads the start of a store into the caller's buffer (its length is the amount asked).</summary>
        private static uint Read(byte[] store, int offset, byte[] buffer)
        {
            uint r = Need();
            if (r != OK) return r;
            if (buffer == null || offset < 0 || offset + buffer.Length > store.Length) return E_INVALID;
            lock (S) Array.Copy(store, offset, buffer, 0, buffer.Length);
            return OK;
        }

        private static uint Write(byte[] store, int offset, byte[] data)
        {
            uint r = Need();
            if (r != OK) return r;
            if (data == null || offset < 0 || offset + data.Length > store.Length) return E_INVALID;
            lock (S) Array.Copy(data, 0, store, offset, data.Length);
            return OK;
        }

        // ---- issue counts and device parameters (Set then Get echoes the bytes) ----

        public uint GetUserIssueCount(ref byte[] bData) => Read(S.UserIssue, 0, bData);
        public uint SetUserIssueCount(string strData, byte[] pData) => Write(S.UserIssue, 0, pData);
        public uint GetFactIssueCount(ref byte[] bData) => Read(S.FactIssue, 0, bData);
        public uint SetFactIssueCount(string strData, byte[] pData) => Write(S.FactIssue, 0, pData);
        public uint GetDevParam(ref byte[] bData) => Read(S.DevParam, 0, bData);
        public uint SetDevParam(string strData, byte[] pData) => Write(S.DevParam, 0, pData);
        public uint GetDevExParam(ref byte[] bData) => Read(S.DevExParam, 0, bData);
        public uint SetDevExParam(string strData, byte[] pData) => Write(S.DevExParam, 0, pData);

        /// <summary>iStartPos counts 4-byte words, as the callers size their buffers in words.</summary>
        public uint GetDevParam2(int iDataType, string strData, int iStartPos, ref byte[] pData)
        {
            byte[] slot;
            lock (S) slot = S.Slot(iDataType);
            return Read(slot, iStartPos * 4, pData);
        }

        public uint SetDevParam2(int iDataType, string strData, int iStartPos, byte[] pData)
        {
            byte[] slot;
            lock (S) slot = S.Slot(iDataType);
            return Write(slot, iStartPos * 4, pData);
        }

        /// <summary>The secured read of the same memory; the key is taken as given.</summary>
        public uint GetDevParamSec(int iDataType, long sKey, int iStartPos, ref byte[] pData)
            => GetDevParam2(iDataType, null, iStartPos, ref pData);

        // ---- raw commands and firmware ----

        public uint CmdSend(byte[] data, int length)
        {
            uint r = Need();
            if (r != OK) return r;
            if (data == null || length <= 0 || length > data.Length) return E_INVALID;
            // The bytes are only kept in a list and nothing reacts to them, so a command sent here
            // changes no printer state.
            lock (S) S.Sent.Add(data.Take(length).ToArray());
            return OK;
        }

        /// <summary>{CMD_CUSTOM, 0x10, 0x01} answers five little-endian int16 temperatures,
        /// {CMD_CUSTOM, 0x10, 0x00} four byte temperatures; other commands answer zeros.</summary>
        public uint CmdRecv(byte[] btCmdArray, int iCmdLen, ref byte[] btRcvData)
        {
            uint r = Need();
            if (r != OK) return r;
            if (btCmdArray == null || iCmdLen <= 0 || iCmdLen > btCmdArray.Length || btRcvData == null) return E_INVALID;
            byte[] answer = Array.Empty<byte>();
            // The answers are fixed bytes, the same on every call whatever the printer has done,
            // and any other command reads back as zeros.
            if (iCmdLen >= 3 && btCmdArray[0] == (byte)SmartComm2.SMART_CMD.CMD_CUSTOM && btCmdArray[1] == 0x10)
                answer = btCmdArray[2] == 0x01
                    ? new byte[] { 30, 0, 40, 0, 45, 0, 35, 0, 30, 0 }
                    : new byte[] { 30, 40, 50, 35 };
            Array.Clear(btRcvData, 0, btRcvData.Length);
            Array.Copy(answer, btRcvData, Math.Min(answer.Length, btRcvData.Length));
            return OK;
        }

        public uint WriteData(byte[] buf, int curr)
        {
            uint r = Need();
            if (r != OK) return r;
            if (buf == null || curr <= 0 || curr > buf.Length) return E_INVALID;
            // Only the byte count grows. The data itself is not kept, so nothing written here can
            // be read back.
            lock (S) S.FirmwareBytes += curr;
            return OK;
        }

        // ---- printer passwords and locks ----

        private static uint ChangePw(ref string stored, string oldPassword, string newPassword)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (S)
            {
                if ((oldPassword ?? "") != stored) return E_WRONG_PW;
                stored = newPassword ?? "";
            }
            return OK;
        }

        public uint SetPassword(string oldPassword, string newPassword) => ChangePw(ref S.Password, oldPassword, newPassword);
        public uint SetUserPassword(string oldPassword, string newPassword) => ChangePw(ref S.UserPassword, oldPassword, newPassword);

        public uint LockPrinter2(string id_nw)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (S)
            {
                if (S.LockedBy != null && S.LockedBy != id_nw) return E_LOCK;
                S.LockedBy = id_nw ?? "";
            }
            return OK;
        }

        public uint UnlockPrinter2(string id_nw)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (S)
            {
                if (S.LockedBy != null && S.LockedBy != (id_nw ?? "")) return E_UNLOCK;
                S.LockedBy = null;
            }
            return OK;
        }

        // ---- network: the calls with id/password check them, the others need NetConnect ----

        private static uint Auth(string id, string pw)
        {
            uint r = Need();
            if (r != OK) return r;
            lock (S) return id != null && S.Users.TryGetValue(id, out var p) && p == pw ? OK : E_AUTH;
        }

        private static uint Connected() => Need() != OK ? E_NOT_OPENED : P.NetConnected ? OK : E_AUTH;

        public uint NetConnect(string id, string pw)
        {
            uint r = Auth(id, pw);
            P.NetConnected = r == OK;
            return r;
        }

        public uint NetClose()
        {
            P.NetConnected = false;
            return OK;
        }

        private static uint Get<T>(uint auth, T stored, ref T config)
        {
            if (auth == OK) lock (S) config = stored;
            return auth;
        }

        public uint NetGetSysConfig(string id, string password, ref SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT sysConfig) => Get(Auth(id, password), S.Sys, ref sysConfig);
        public uint NetGetSvcConfig(string id, string password, ref SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT svcConfig) => Get(Auth(id, password), S.Svc, ref svcConfig);
        public uint NetGetOcpConfig(string id, string password, ref SmartComm2.SMART_OCP_CONFIG_VER3_ALT ocpConfig) => Get(Auth(id, password), S.Ocp, ref ocpConfig);
        public uint NetGetSotiConfig(string id, string password, ref SmartComm2.SMART_SOTI_CONFIG_VER1 sotiConfig) => Get(Auth(id, password), S.Soti, ref sotiConfig);
        public uint NetGetCloudConfig(ref SmartComm2.SMART_CLOUD_CONFIG cloudConfig) => Get(Connected(), S.Cloud, ref cloudConfig);

        public uint NetGetCertConfig(ref SmartComm2.SMART_CERTIFICATE_CONFIG cert_config)
        {
            uint r = Connected();
            if (r != OK) return r;
            lock (S) cert_config = S.Cert ?? EmptyCert();
            return OK;
        }

        private static SmartComm2.SMART_CERTIFICATE_CONFIG EmptyCert()
        {
            var services = new SmartComm2.CERT_SERVICE[2];
            for (int i = 0; i < 2; i++)
                services[i] = new SmartComm2.CERT_SERVICE
                {
                    ca_pem = new byte[16384], client_pem = new byte[16384], client_key = new byte[16384], client_key_pw = new byte[64]
                };
            return new SmartComm2.SMART_CERTIFICATE_CONFIG
            {
                ver = 1,
                service = services,
                service_8021x = new SmartComm2.SERVICE_8021X
                {
                    ca_pem = new byte[16384], client_eth_pem = new byte[16384], client_eth_key = new byte[16384], client_eth_key_pw = new byte[64],
                    client_wifi_pem = new byte[16384], client_wifi_key = new byte[16384], client_wifi_key_pw = new byte[64]
                }
            };
        }

        private static uint Set<T>(uint auth, ref T stored, T config)
        {
            if (auth == OK) lock (S) stored = config;
            return auth;
        }

        public uint NetSetSysConfig(string id, string password, SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT sysConfig) => Set(Auth(id, password), ref S.Sys, sysConfig);
        public uint NetSetSvcConfig(string id, string password, SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT svcConfig) => Set(Auth(id, password), ref S.Svc, svcConfig);
        public uint NetSetOcpConfig(string id, string password, SmartComm2.SMART_OCP_CONFIG_VER3_ALT ocpConfig) => Set(Auth(id, password), ref S.Ocp, ocpConfig);
        public uint NetSetSotiConfig(string id, string password, SmartComm2.SMART_SOTI_CONFIG_VER1 sotiConfig) => Set(Auth(id, password), ref S.Soti, sotiConfig);
        public uint NetSetCloudConfig(SmartComm2.SMART_CLOUD_CONFIG cloudConfig) => Set(Connected(), ref S.Cloud, cloudConfig);
        public uint NetSetCertConfig(SmartComm2.SMART_CERTIFICATE_CONFIG cert_config) => Set(Connected(), ref S.Cert, cert_config);

        public uint NetGetEthernet(ref string currentIp)
        {
            uint r = Need();
            if (r == OK) lock (S) currentIp = new IPAddress(S.Sys.ip ?? new byte[4]).ToString();
            return r;
        }

        public uint NetGetVersion(string id, string password, ref string prod_word, ref string patch_word)
        {
            uint r = Auth(id, password);
            // These are fixed version strings, and neither NetUpgrade nor WriteData changes them.
            if (r == OK) { prod_word = "OS 1.0.0"; patch_word = "FS 1.0.0"; }
            return r;
        }

        /// <summary>One account name per line.</summary>
        public uint NetGetUserList(string id, string password, ref string userList)
        {
            uint r = Auth(id, password);
            if (r == OK) lock (S) userList = string.Join("\n", S.Users.Keys);
            return r;
        }

        public uint NetAddUser(string id, string net_password, string account, string password)
        {
            uint r = Auth(id, net_password);
            if (r != OK) return r;
            lock (S)
            {
                if (string.IsNullOrEmpty(account) || S.Users.ContainsKey(account)) return E_ADD_USER;
                S.Users[account] = password ?? "";
            }
            return OK;
        }

        public uint NetDeleteUser(string id, string net_password, string account)
        {
            uint r = Auth(id, net_password);
            if (r != OK) return r;
            lock (S) return account != "admin" && account != null && S.Users.Remove(account) ? OK : E_DEL_USER;
        }

        public uint NetChangePassword(string id, string net_password, string account, string password)
        {
            uint r = Auth(id, net_password);
            if (r != OK) return r;
            lock (S)
            {
                if (account == null || !S.Users.ContainsKey(account)) return E_PASSWD_USER;
                S.Users[account] = password ?? "";
            }
            return OK;
        }

        /// <summary>Takes the path of the firmware file; a missing file fails.</summary>
        public uint NetUpgrade(string DeviceDescription, string NetId, string password, string binary)
        {
            uint r = Auth(NetId, password);
            if (r != OK) return r;
            // The firmware file is only checked to exist; it is never read or sent.
            return IsOurs(DeviceDescription) && File.Exists(binary) ? OK : E_UPGRADE;
        }
    }
}

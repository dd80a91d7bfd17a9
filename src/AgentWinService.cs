using SC2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelriRio
{
    /// <summary>
    /// Agent専用の追加メソッドを実装するクラス
    /// </summary>
    public class AgentWinService : SC2CoreService
    {
        /// <summary>
        /// プリンタの対応機能の情報から、利用可能なモジュールのリストを返す
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint GetModuleList(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            // Builds the module list from the capability bits of the X2 status. The status layout
            // differs by device group, so the same module sits in a different field and bit per
            // group. For example, MG is bit 30 of s81.ms, bit 51 of s52.ms2 and bit 14 of s51.ms.
            uint ret = Lib.DLS_SUCCESS;

            // DLLを呼び出す
            // Call DLL...
            SC2.CSC2.SMSTATX2 buf = new SC2.CSC2.SMSTATX2();
            // On failure nothing is written to func_result.
            ret = smart.GetX2Status(ref buf);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            // 実行した結果地を出力用のデータに格納する
            // Store results in the output data.
            List<int> module_list = new List<int>();
            // MAG is listed for every device group without consulting any bit.
            module_list.Add((int)ModuleType.MAG);
            // Any group not named below, including unknown ones, is read through the s51 layout.
            switch (DeviceCtx.DeviceGroup) {
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    {
                        UInt64 ms = buf.s81.ms;
                        if ((ms & (1UL << 35)) != 0) module_list.Add((int)ModuleType.LED);
                        if ((ms & (1UL << 30)) != 0) module_list.Add((int)ModuleType.MG);
                    }
                    break;
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                    {
                        UInt64 ms2 = buf.s52.ms2;
                        if ((ms2 & (1UL << 52)) != 0) module_list.Add((int)ModuleType.MAG_EJECT);
                        if ((ms2 & (1UL << 51)) != 0) module_list.Add((int)ModuleType.MG);
                        if ((ms2 & (1UL << 48)) != 0) module_list.Add((int)ModuleType.HOLODOOR);
                        if ((ms2 & (1UL << 49)) != 0) module_list.Add((int)ModuleType.HOLOSET);
                        if ((ms2 & (1UL << 50)) != 0) module_list.Add((int)ModuleType.PUNCH);
                    }
                    break;
                default:
                    {
                        UInt64 ms = buf.s51.ms;
                        if ((ms & (1UL << 15)) != 0) module_list.Add((int)ModuleType.MAG_EJECT);
                        if ((ms & (1UL << 14)) != 0) module_list.Add((int)ModuleType.MG);
                    }
                    break;
            }
            // The SMART81PLUS branch above never adds MAG_EJECT from a bit, so here it is added
            // for that group unconditionally. The Contains check keeps it to one entry even if a
            // status bit also adds it.
            if (DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS) {
                if (!module_list.Contains((int)ModuleType.MAG_EJECT)) module_list.Add((int)ModuleType.MAG_EJECT);
            }
            // func_result holds the values as decimal JSON numbers in the order they were added.
            // The console copy shows the same values as two-digit hex, so 10 appears as "0A".
            func_result = JsonSerializer.Serialize(module_list);
            console_msg = "[ " + JoinValues(module_list, x => $"{x:X2}", ", ") + " ]";

            return ret;
        }

        /// <summary>
        /// SMART-81専用のカード情報取得メソッド
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint GetRetFilmInfo(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            // Only SMART81 and SMART81PLUS pass the group check below. SMART81H is rejected like
            // any other group, with the same text in both the console message and the result.
            uint ret = Lib.DLS_SUCCESS;

            // この機能を持たない機種では、ここでエラーを返す
            // This function is only for SMART-81
            if (DeviceCtx.DeviceGroup != CSC2.SMART_DEVGROUP.GROUP_SMART81 &&
                DeviceCtx.DeviceGroup != CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS) {
                console_msg = "This function is only for SMART-81";
                func_result = "This function is only for SMART-81";
                return ErrorCode.SM_F_NOTSUPPORTYET;
            }

            // DLLを呼び出す
            // Call DLL...
            // プリンターのカード情報を取得する
            // Get the printer's card information.
            CSC2.SMSTAT1_S81 sm = new CSC2.SMSTAT1_S81();
            CSC2.PRINTER_STATUS_EXTENDED ex_ps = new CSC2.PRINTER_STATUS_EXTENDED();
            ret = smart.ExGetStatus2(ref sm, ref ex_ps);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            // 実行した結果地を出力用のデータに格納する
            // Store results in the output data.
            JsonObject retobj = new JsonObject() {
                { "type", ex_ps.film.type },        // Card type    カード種別
                { "max", ex_ps.film.max },          // Max yield    最大枚数
                { "remain", ex_ps.film.curr },      // Remaining    残量
                { "grade", ex_ps.film.maker }       // film quality カードの品質
            };
            func_result = JsonSerializer.Serialize(retobj);
            console_msg = "[ " + JoinJsonValues(retobj, ", ") + " ]";
            return ret;
        }

        /// <summary>
        /// ラミネータのリボン情報取得メソッド
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint GetLamiFilmInfo(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // DLLを呼び出す
            // Call DLL...
            // ラミネータのリボン情報を取得する
            // Get the laminator's ribbon information.
            UInt64 opts = 0;
            CSC2.LAMINATOR_STATUS_EXTENDED ex_ps = new CSC2.LAMINATOR_STATUS_EXTENDED();
            ret = smart.ExGetLamiStatus(ref opts, ref ex_ps);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            // 実行した結果地を出力用のデータに格納する
            // Store results in the output data.
            byte[] device_id_byte = BitConverter.GetBytes(ex_ps.machine.model);
            // BitConverter uses the machine byte order, which is little-endian on the platforms
            // Windows runs on, so index 0 is the low byte.
            byte[] film_id_byte = BitConverter.GetBytes(ex_ps.film.model);
            // The two lowest bytes of the model are shown as characters, high byte first. A model
            // of 0x4142 gives bytes {0x42, 0x41} and the text "[AB]". Any higher bytes of the
            // model are not shown.
            string device_id = $"[{(char)device_id_byte[1]}{(char)device_id_byte[0]}]";
            // Vendor and region follow as hex with at least two digits, giving a code such as
            // "[AB][05][01]".
            device_id += $"[{ex_ps.machine.vendor:X2}]";
            device_id += $"[{ex_ps.machine.region:X2}]";
            string film_id = $"[{(char)film_id_byte[1]}{(char)film_id_byte[0]}]";
            film_id += $"[{ex_ps.film.vendor:X2}]";
            film_id += $"[{ex_ps.film.region:X2}]";
            // The first four keys match GetRetFilmInfo, including the renames from curr to remain
            // and from maker to grade. The two composed codes are added after them.
            JsonObject retobj = new JsonObject() {
                { "type", ex_ps.film.type },        // Card type    カード種別
                { "max", ex_ps.film.max },          // Max yield    最大枚数
                { "remain", ex_ps.film.curr },      // Remaining    残量
                { "grade", ex_ps.film.maker },      // film quality カードの品質
                { "laminator_code", device_id },    // laminator code ラミネータコード
                { "film_code", film_id }            // film code      リボンコード
            };
            func_result = JsonSerializer.Serialize(retobj);
            console_msg = "[ " + JoinJsonValues(retobj, ", ") + " ]";
            return ret;
        }

        /// <summary>
        /// センサーの動作試験で、引数が未指定のとき機種に合わせたデフォルト値を使用する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint MoveSensorWithDefault(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            int sensor_type = 0;
            int speed = -10;
            // A missing argument or a JSON null keeps the default. The count check avoids indexing
            // past a short array, and a non-numeric value throws from the cast instead of falling
            // back.
            if (args_length > 0 && func_args[0] != null) {                      // [0]：センサータイプ       Sensor type
                sensor_type = (int)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // [1]：センサー移動の速度   Speed of sensor movement
                speed = (int)func_args[1];
            }

            // 基本パラメーターを使用するとき値 Values when using basic parameters
            int detection_method = 1;   // センサーの検出方法
            int detection_count = 100;  // センサーの検出回数

            // センサータイプがデフォルト指定のときは機種に合わせた値に変換する
            // If the sensor type is specified as the default, convert it to a value that matches the model.
            bool flip = true;
            // Codes 99 to 105 are aliases mapped to sensor types 0 to 6. Any other value,
            // including 0 to 6 themselves, is passed to MoveSensor unchanged.
            switch (sensor_type) {
                case 99:    // default sensor type
                    // センサータイプをスマート31/51の値（インプリント用センサー）に変換
                    // Convert sensor type to Smart 31/51 values (imprint sensor)
                    sensor_type = 0;
                    break;
                case 100:   // default front sensor type
                    // センサータイプをフロントセンサーの値に変換
                    // Convert sensor type to front sensor value
                    sensor_type = 1;
                    break;
                case 101:   // default back sensor type
                    // センサータイプをバックセンサーの値に変換
                    // Convert sensor type to back sensor value
                    sensor_type = 2;
                    break;
                case 102:   // default flip back sensor type
                    // Codes 102 to 105 need a flipper. A missing flipper returns SM_FAIL at once,
                    // whatever IsFlippable returned. An IsFlippable error with flip still true is
                    // caught after the switch.
                    ret = smart.IsFlippable(ref flip);
                    if (!flip)
                    {
                        console_msg = "failed : no flipper is installed";
                        return Return.SM_FAIL;
                    }
                    sensor_type = 3;
                    break;
                case 103:   // default magnetic head sensor type
                    ret = smart.IsFlippable(ref flip);
                    if (!flip)
                    {
                        console_msg = "failed : no flipper is installed";
                        return Return.SM_FAIL;
                    }
                    sensor_type = 4;
                    break;
                case 104:   // default imprint sensor type
                    ret = smart.IsFlippable(ref flip);
                    if (!flip)
                    {
                        console_msg = "failed : no flipper is installed";
                        return Return.SM_FAIL;
                    }
                    sensor_type = 5;
                    break;
                case 105:   // default front-back sensor type
                    ret = smart.IsFlippable(ref flip);
                    if (!flip)
                    {
                        console_msg = "failed : no flipper is installed";
                        return Return.SM_FAIL;
                    }
                    sensor_type = 6;
                    break;
            }
            // ret can only be a failure here from an IsFlippable call, because codes 99 to 101 and
            // unmapped codes make no call.
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            // DLLを呼び出す
            // Call DLL...
            ret = smart.MoveSensor(
                sensor_type,        // センサータイプ        Sensor type
                detection_method,   // センサーの検出方法    Sensor detection method
                speed,              // センサー移動の速度    Sensor movement speed
                detection_count     // センサーの検出回数    Sensor detection count
            );
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// 指定したスロットの機器に設定値を要求する（SMART-31/51/62用）
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint GetDevParam2Seq(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            int slot_no = 0;            // スロット番号              Slot Number
            string req_data = "";       // 送信データ                Send Data
            int msg_id = 0;             // メッセージID              Message ID
            // rcv_length is in 4-byte words. The default 32 words gives a 128-byte buffer, and 0
            // gives an empty one.
            int rcv_length = 32;        // 受信長（ワード）          Reception length (word)
            int dev_type = 64;          // デバイスの種類            Device Type
            if (args_length > 0 && func_args[0] != null) {                      // [0]：スロット番号         Slot Number
                slot_no = (int)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // [1]：送信データ           Send Data
                req_data = (string)func_args[1];
            }
            if (args_length > 2 && func_args[2] != null) {                      // [2]：メッセージID         Message ID
                msg_id = (int)func_args[2];
            }
            if (args_length > 3 && func_args[3] != null) {                      // [3]：受信長（ワード）     Reception length (word)
                rcv_length = (int)func_args[3];
            }
            if (args_length > 4 && func_args[4] != null) {                      // [4]：デバイスの種類       Device Type
                dev_type = (int)func_args[4];
            }

            // 受信バッファは長さをバイトで指定するのでワードの長さに4を掛ける：Multiply by 4 to specify the length of the receive buffer in bytes
            byte[] recv_data = new byte[rcv_length * 4];

            // DLLを呼び出す
            // Call DLL...
            // 対応機能情報の取得
            // Get supported function information
            ret = smart.GetDevParam2(slot_no, req_data, msg_id, ref recv_data);
            // console_msg is appended to here and below, unlike most methods in this class, so
            // text already in the buffer is kept.
            if (ret == Lib.DLS_SUCCESS) {
                console_msg += "OK\n";
            } else {
                console_msg += $"failed 0x{ret:X8}\n";
                return ret;
            }

            // 送受信内容を画面に表示する
            string recdata_str = "";
            // Each byte becomes two upper-case hex digits and a space, so 128 bytes give 384
            // characters, including a trailing space. The whole buffer is dumped, and the JSON
            // "data" field carries the same string.
            for (int index = 0; index < recv_data.Length; index++) {
                recdata_str += $"{recv_data[index]:X02} ";
            }
            console_msg += $"        Receive : {recdata_str}\n"; // 文字長整合

            // 実行した結果地を出力用のデータに格納する
            // Store results in the output data.
            JsonObject retobj = new JsonObject() {
                { "slot", slot_no },        // スロット番号   Slot Number
                { "dev_type", dev_type },   // デバイスの種類 Device Type
                { "data", recdata_str }     // 受信データ     Receive Data
            };
            func_result = JsonSerializer.Serialize(retobj);
            console_msg += "[" + JoinJsonValues(retobj, ", ") + " ]";

            return ret;
        }

        /// <summary>
        /// 指定したスロットの機器に設定値を要求する（SMART-81用）
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint GetDevParamSecSeq(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            int slot_no = 0;                    // スロット番号              Slot Number
            // The default request is 16 hex digits, the most that fits the Int64 parsed below.
            string req_data = "0x1234567890123456";// 送信データ                Send Data
            int msg_id = 0;                     // メッセージID              Message ID
            int rcv_length = 32;                // 受信長（ワード）          Reception length (word)
            int dev_type = 64;                  // デバイスの種類            Device Type
            if (args_length > 0 && func_args[0] != null) {                      // [0]：スロット番号     Slot Number
                slot_no = (int)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // [1]：送信データ       Send Data
                req_data = (string)func_args[1];
            }
            if (args_length > 2 && func_args[2] != null) {                      // [2]：メッセージID     Message ID
                msg_id = (int)func_args[2];
            }
            if (args_length > 3 && func_args[3] != null) {                      // [3]：受信長（ワード） Reception length (word)
                rcv_length = (int)func_args[3];
            }
            if (args_length > 4 && func_args[4] != null) {                      // [4]：デバイスの種類   Device Type
                dev_type = (int)func_args[4];
            }

            // 入力パラメータをチェックする
            // Check the input parameters.
            if (req_data.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
                req_data = req_data.Substring(2);
            }
            // Base-16 parsing treats the digits as a raw 64-bit pattern, so "FFFFFFFFFFFFFFFF"
            // becomes -1. More than 16 digits throws OverflowException, and non-hex characters
            // throw FormatException instead of returning an error code.
            long req_data_n = Convert.ToInt64(req_data, 16);

            // 受信バッファは長さをバイトで指定するのでワードの長さに4を掛ける：Multiply by 4 to specify the length of the receive buffer in bytes
            byte[] recv_data = new byte[rcv_length * 4];

            // DLLを呼び出す
            // Call DLL...
            // 対応機能情報の取得
            // Get supported function information
            ret = smart.GetDevParamSec(slot_no, req_data_n, msg_id, ref recv_data);
            if (ret == Lib.DLS_SUCCESS) {
                console_msg += "OK\n";
            } else {
                console_msg += $"failed 0x{ret:X8}\n";
                return ret;
            }

            // 送受信内容を画面に表示する
            string recdata_str = "";
            // The dump format is the same as in GetDevParam2Seq.
            for (int index = 0; index < recv_data.Length; index++) {
                recdata_str += $"{recv_data[index]:X02} ";
            }
            console_msg += $"        Receive : {recdata_str}\n"; // 文字長整合

            // 実行した結果地を出力用のデータに格納する
            // Store results in the output data.
            JsonObject retobj = new JsonObject() {
                { "slot", slot_no },        // スロット番号   Slot Number
                { "dev_type", dev_type },   // デバイスの種類 Device Type
                { "data", recdata_str }     // 受信データ     Receive Data
            };
            func_result = JsonSerializer.Serialize(retobj);
            console_msg += "[" + JoinJsonValues(retobj, ", ") + " ]";

            return ret;
        }

        /// <summary>
        /// Portal2からファイルのバイナリデータを受け取り、PCにファイルを保存する
        /// Receives binary data of a file from Portal2 and saves the file on the PC.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <param name="ctx">実行時のコンテキスト</param>
        /// <returns>処理の結果</returns>
        public uint SaveFileToPC(
            JsonArray func_args,
            ref string console_msg,
            CommandContext ctx)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            string filename = "filename.ext";
            string data = "empty";
            if (args_length > 0 && func_args[0] != null) {          // [0]：Portal2で保存するファイル名          File name to save in portal2
                filename = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {          // [1]：データ                              Data
                data = (string)func_args[1];
            }
            // 保存先が一時フォルダの中に収まることを確認する
            // Make sure the destination stays inside the temp folder.
            string tempdir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath())) + Path.DirectorySeparatorChar;
            // Path.Combine returns the file name alone when it is rooted, and GetFullPath resolves
            // ".." segments. Absolute names and upward traversal therefore both come out as paths
            // outside the temp root and fail the check below.
            string savepath = Path.GetFullPath(Path.Combine(tempdir, filename));
            // The length test rejects names that resolve to the temp root itself, such as an empty
            // name or ".". The prefix comparison ignores case, as Windows paths do. The
            // accumulator is reset so a rejected request leaves no partial data behind for the
            // next transfer.
            if (!savepath.StartsWith(tempdir, StringComparison.OrdinalIgnoreCase) || savepath.Length <= tempdir.Length) {
                console_msg = "failed : invalid file name";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return ErrorCode.SM_F_INVALIDPARAM; // 入力パラメータエラー
            }

            // もし受け取ったデータが最大サイズを超える場合はバッファを初期化してエラーを返す
            // If the received data exceeds the maximum size, initialize the buffer and return an error.
            var success = ctx.ClientCtx.Accumulator.AddReceivedData(data);
            if (!success) {
                console_msg = "failed : received data exceeds maximum size";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return 0x80000042;
            }

            // 受信中の場合は処理を中断する
            if (ctx.ClientCtx.Accumulator.IsTransferState(TransferState.IN_PROGRESS)) return Lib.DLS_SUCCESS;

            // 設定値を格納するバッファの初期化
            // Initialize Buffer
            string savedata = ctx.ClientCtx.Accumulator.GetReceivedData();

            // base64有効なパディングが追加されていない場合は適切なパディングを手動で追加
            // There are two reasons for this.
            // The first is that the data may be corrupted when it travels through the network and the request body.
            // The second reason is that we assume that there may be unsaved data in the accumulator buffer, even if the transfer status is termination.
            int mod = savedata.Length % 4;
            if (mod == 2) { savedata += "=="; }
            else if (mod == 3) { savedata += "="; }
            else if (mod != 0) {
                // パディングを追加しても長さが合わない場合はエラーを返す
                // If the length is still not correct after adding padding, Return an error.
                console_msg = "failed : invalid file data";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return ErrorCode.SM_F_INVALIDPARAM; // 入力パラメータエラー
            }

            // Base64をデコードして、保存先に書き込み
            // Decode Base64 and write to file
            try {
                // Only a FormatException from the decode is turned into a parameter error. An I/O
                // failure from the write propagates as an exception.
                File.WriteAllBytes(savepath, Convert.FromBase64String(savedata));
            } catch (FormatException) {
                console_msg = "failed : invalid file data";
                ctx.ClientCtx.Accumulator.ResetReceivedData();
                return ErrorCode.SM_F_INVALIDPARAM; // 入力パラメータエラー
            }

            // The reset after a successful write makes the next transfer from this client start
            // from an empty buffer.
            ctx.ClientCtx.Accumulator.ResetReceivedData();
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// キャリブレーションを行う
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint DoCalibration(
            JsonArray func_args,
            ref string console_msg)
        {
            // The status is cleared first, so the status read after the command reflects this
            // calibration. A card-model-mismatch bit then replaces the success code, and that bit
            // is in a different word for each group.
            uint ret = Lib.DLS_SUCCESS;


            // DLLを呼び出す
            // Call DLL...
            {
                // キャリブレーション前にステータスをクリアする
                // Clear status before calibration.
                ret = smart.ClearStatus();
                if (ret != Lib.DLS_SUCCESS) {
                    console_msg = "failed";
                    return ret;
                }

                // 機種導出のためプリンタのステータスを取得する
                // Get printer status to determine device model.
                CSC2.SMSTATX2 buf = new CSC2.SMSTATX2();
                ret = smart.GetX2Status(ref buf);
                if (ret != Lib.DLS_SUCCESS) {
                    console_msg = "failed : get status failed";
                    return ret;
                }

                // 構造体のバイト配列を作成
                var sndbuf = new byte[] {
                    (byte)JobType.ST_CALIBRARION,   // インプリント機構のセンサーオフセット値補正の実行を指示するコマンドタイプの値をセットします。
                    0x1F,                           // 0x1F固定値
                    0x00                            // パティーング
                };

                // コマンドを実行して返却コードを戻り値にセットする
                WaitForDeviceReady(DeviceCtx.DeviceGroup, 100);
                ret = smart.CmdSend(sndbuf, sndbuf.Length);
                if (ret != Lib.DLS_SUCCESS) {
                    console_msg = "failed : calibration command failed";
                    return ret;
                }

                // 動作完了まで待機
                // Wait until operation is completed
                WaitForDeviceReady(DeviceCtx.DeviceGroup, 100);

                // 校正後のステータスでエラーを確認する
                // Check the errors in the status read after calibration.
                ret = smart.GetX2Status(ref buf);
                if (ret != Lib.DLS_SUCCESS) {
                    console_msg = "failed : get status failed";
                    return ret;
                }
                // A failed GetX2Status has already returned above, so only a successful read
                // reaches this check. Groups not listed get SM_F_NOTSUPPORTYET after the command
                // has already been sent.
                switch (DeviceCtx.DeviceGroup) {
                    case CSC2.SMART_DEVGROUP.GROUP_SMART30:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART50:
                        if ((buf.s50.status & 0x0001_0000_0000_0000ul) != 0) {   // bit48:カード型番不一致
                            ret = 0x8000001B;
                        }
                        break;
                    case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                        if ((buf.s51.status & 0x0000_0040_0000_0000ul) != 0) {  // bit38:カード型番不一致
                            ret = 0x8000001B;
                        }
                        break;
                    case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                        if ((buf.s52.ef1 & 0x0000_0000_0400_0000ul) != 0) {  // bit26:カード型番不一致
                            ret = 0x8000001B;
                        }
                        break;
                    case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                    case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                        if ((buf.s81.ef & 0x00_0000_0000_0800ul) != 0) {    // bit11:カード型番不一致
                            ret = 0x8000001B;
                        }
                        break;
                    default:
                        console_msg = "failed : this device is not supported";
                        ret = ErrorCode.SM_F_NOTSUPPORTYET;
                        break;
                }

                // ステータスのクリアは、一連の処理の最後にまとめて実施するので、ここでは実施しない
                // Status clearing is not performed here as it is carried out collectively at the end of a series of processes.
            }

            return ret;
        }

        /// <summary>
        /// テスト用にモーターを動作させる
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint RunMotor(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 入力パラメータをチェックする
            // Check the input parameters.
            short spindle = 1;
            short speed = 4000;
            if (args_length > 0 && func_args[0] != null) {                      // spindle   [0]：スピンドル
                spindle = (short)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // speed     [1]：速度
                speed = (short)func_args[1];
            }
            // The byte cast keeps only the low 8 bits of spindle, so 258 becomes 2.
            byte target = (byte)spindle;

            // DLLを呼び出す
            // Call DLL...
            // RUNテストの起動
            // Activates RUN test
            switch (DeviceCtx.DeviceGroup) {
                case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                    ret = smart.ToggleRunTest(
                        spindle,    // spindle
                        0,          // 0:running, 1:done, 2:error
                        0,          // connected
                        0,          // is_connecting
                        0,          // cur_value
                        0           // max_value
                    );
                    if (ret != Lib.DLS_SUCCESS) {
                        console_msg = "failed";
                        return ret;
                    }
                    break;
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    var sndbuf = new byte[] {
                        (byte)JobType.ST_RUNMOTOR,  // スピンドルモータの停止・動作を指示するコマンドタイプの値をセットします。
                        0x70,                       // 0x70固定値
                        target                      // スピンドルモータの駆動／停止 0x00：停止，0x01：時計回り，0x02：反時計回り
                    };
                    // The speed bytes from SplitShortToBytes are appended after the three header
                    // bytes, in the byte order that helper produces.
                    byte[] spindle_speed = Lib.SplitShortToBytes(speed);
                    sndbuf = sndbuf.Concat(spindle_speed).ToArray();
                    // コマンドを実行して返却コードを戻り値にセットする
                    ret = smart.CmdSend(sndbuf, sndbuf.Length);
                    if (ret != Lib.DLS_SUCCESS) {
                        console_msg = "failed";
                        return ret;
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// テスト用にラミネーターモーターを動作させる
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint RunLamiMotor(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 入力パラメータをチェックする
            // Check the input parameters.
            short speed = 1000;
            if (args_length > 0 && func_args[0] != null) {                      // [0]：速度
                speed = (short)func_args[0];
            }
            // スピンドル回転方向 spindle rotation direction
            // 0x00：停止（スラック位置），0x01：巻き取り，0x02：巻き戻し
            // 0x00: Stop (slack position), 0x01: Wind, 0x02: Rewind
            // 0x10：ヘッドロック方向（162°）の停止 0x12：ヘッドアンロック方向（340°）の停止
            // 0x10: Stop in head lock direction (162°) 0x12: Stop in head unlock direction (340°)
            // 0x11：ヘッドロック方向（162°） 0x13：ヘッドアンロック方向（340°
            // 0x11: Head lock direction (162°) 0x13: Head unlock direction (340°)
            byte lock_move = 0x10;
            // The lock frame is used for the 31/51/32/52/62 groups and the unlock frame for the
            // SMART-81 groups. Each group sends only one of them.
            byte unlock_move = 0x13;

            // DLLを呼び出す
            // Call DLL...
            // RUNテストの起動
            // Activates RUN test
            var sndbuf_lu = new byte[] {
                (byte)JobType.ST_RUNMOTOR,  // スピンドルモータの停止・動作を指示するコマンドタイプの値をセットします。
                0x70,                       // 0x70固定値
                lock_move                   // スピンドルモータの駆動／停止 0x10：停止ロック方向）,0x11：ロック方向（162°）
            };
            var sndbuf_la = new byte[] {
                (byte)JobType.ST_RUNMOTOR,  // スピンドルモータの停止・動作を指示するコマンドタイプの値をセットします。
                0x70,                       // 0x70固定値
                unlock_move                 // スピンドルモータの駆動／停止 0x12：停止（アンロック方向）0x13：アンロック方向（340°）
            };

            // Speed is appended only to the SMART-81 frame. The other groups send the 3-byte lock
            // frame without it.
            byte[] spindle_speed = Lib.SplitShortToBytes(speed);

            switch (DeviceCtx.DeviceGroup) {
                case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                    // コマンドを実行して返却コードを戻り値にセットする
                    ret = smart.CmdSend(sndbuf_lu, sndbuf_lu.Length);
                    if (ret != Lib.DLS_SUCCESS) {
                        console_msg = "failed";
                        return ret;
                    }
                    break;
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    // The SMART-81 frame is 3 header bytes, then 4 zero bytes, then the speed
                    // bytes. The zero bytes place the speed at offset 7.
                    sndbuf_la = sndbuf_la.Concat(new byte[] { 0x00, 0x00, 0x00, 0x00 }).Concat(spindle_speed).ToArray();
                    // コマンドを実行して返却コードを戻り値にセットする
                    ret = smart.CmdSend(sndbuf_la, sndbuf_la.Length);
                    if (ret != Lib.DLS_SUCCESS) {
                        console_msg = "failed";
                        return ret;
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// プリンターのパスワードを変更する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint PrinterChangePassword(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            string oldPassword = "";
            string newPassword = "";
            if (args_length > 0 && func_args[0] != null) {                      // [0]：変更前のパスワード
                oldPassword = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // [1]：変更後のパスワード
                newPassword = (string)func_args[1];
            }
            // Both passwords are limited to 8 characters, counted as UTF-16 chars rather than
            // bytes. A missing or null argument stays empty and passes the check. The check
            // returns before any device call.
            if (oldPassword.Length > 8 || newPassword.Length > 8) {
                console_msg = "failed : password length is too long";
                return 0x8000020C;
            }

            // プリンターのパスワードを変更する
            // Change the printer's password.
            ret = smart.SetPassword(oldPassword, newPassword);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// プリンターのユーザーパスワードを変更する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint PrinterChangeUserPassword(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            string oldPassword = "";
            string newPassword = "";
            if (args_length > 0 && func_args[0] != null) {                      // [0]：変更前のパスワード
                oldPassword = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {                      // [1]：変更後のパスワード
                newPassword = (string)func_args[1];
            }
            // The limits and error code are the same as in PrinterChangePassword.
            if (oldPassword.Length > 8 || newPassword.Length > 8) {
                console_msg = "failed : password length is too long";
                return 0x8000020C;
            }

            // プリンターのパスワードを変更する
            // Change the printer's password.
            ret = smart.SetUserPassword(oldPassword, newPassword);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// ノンブロック印刷開始前に侵入検知を無効化する
        /// この機能はサーバーAgent以外で実装する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint PrintInitializedNonBlocking(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            // The current value is read first so the exact prior setting can be restored after
            // printing, rather than being forced on.
            int INTRUDE_MODE_CONFIG_ITEM_INDEX = 6;
            int current_config_value = 1;

            // 現在の侵入検知設定を取得する
            // Get the current intrusion detection setting.
            ret = smart.GetConfig(INTRUDE_MODE_CONFIG_ITEM_INDEX, ref current_config_value);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Get Config failed";
                return ret;
            }

            // ノンブロック印刷開始前に侵入検知 設定を無効化する
            // Disable intrusion detection before starting non-blocking printing.
            ret = smart.SetConfig(INTRUDE_MODE_CONFIG_ITEM_INDEX, 0);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Set Config befor Print failed";
                return ret;
            }

            // PrintAPIの実行
            // Execute Print API
            ret = smart.Print();
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Print failed";
                // On print failure the setting is restored before returning. The result of that
                // restore is ignored, so the print error is what comes back.
                smart.SetConfig(INTRUDE_MODE_CONFIG_ITEM_INDEX, current_config_value);
                return ret;
            }

            // 侵入検知を有効にする
            // Restore intrusion detection.
            ret = smart.SetConfig(INTRUDE_MODE_CONFIG_ITEM_INDEX, current_config_value);
            // If the restore fails after a successful print, the setting is left at 0 and the
            // restore error is returned.
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Set Config after Print failed";
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// 指定した磁気ヘッドのすべてのトラックの設定値を取得する（カード搬送なし）
        /// 関数に設定するトラック引数はDLLと異なる引数を設定していることに注意する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint MagGetAllBufferNoTrack(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // DLLを呼び出す
            // Call DLL...
            // 指定したトラックの磁気コーデック設定値の取得
            bool[] read_enable = new bool[] { true, true, true, true };
            // All four tracks are always requested, and func_args is not read.
            int track = 4;
            string custom_data_1 = "";
            string custom_data_2 = "";
            string custom_data_3 = "";
            string custom_data_4 = "";
            int[] track_buffer_size = new int[track];
            ret = smart.MagGetAllBuffer(
                read_enable[0], ref custom_data_1,
                read_enable[1], ref custom_data_2,
                read_enable[2], ref custom_data_3,
                read_enable[3], ref custom_data_4,
                ref track_buffer_size
                );
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }
            for (int index = 0; index < track; index++) {
                // A negative size marks a failed track. It is reported in the console only and
                // does not change ret, so a partial read still returns success. The index is
                // zero-based, so the first track appears as "track 0".
                if (track_buffer_size[index] < 0) {
                    console_msg += $"track {index} read failed, length={track_buffer_size[index]} ";
                }
            }

            // 各実行結果を出力用のデータに格納する
            // Store each execution result in the output data.
            JsonArray retobj = new JsonArray() { { custom_data_1 }, { custom_data_2 }, { custom_data_3 }, { custom_data_4 } };
            // The result is always a four-element JSON array of strings in track order.
            func_result = JsonSerializer.Serialize(retobj);

            return ret;
        }

        /// <summary>
        /// 指定した磁気ヘッドのすべてのトラックの磁気制御プロトコルに設定値を設定する（カード搬送なし）
        /// 関数に設定するトラック引数はDLLと異なる引数を設定していることに注意する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint MagSetAllBufferNoTrack(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            int target = 7;                     // [0]：トラック
            string buff1 = "";                  // [1]：トラック1に設定するデータ        Data to be set on track 1
            string buff2 = "";                  // [2]：トラック2に設定するデータ        Data to be set on track 2
            string buff3 = "";                  // [3]：トラック3に設定するデータ        Data to be set on track 3
            string buff4 = "";                  // [4]：トラック4に設定するデータ        Data to be set on track 4
            if (args_length > 0 && func_args[0] != null) {
                target = (int)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {
                buff1 = (string)func_args[1];
            }
            if (args_length > 2 && func_args[2] != null) {
                buff2 = (string)func_args[2];
            }
            if (args_length > 3 && func_args[3] != null) {
                buff3 = (string)func_args[3];
            }
            if (args_length > 4 && func_args[4] != null) {
                buff4 = (string)func_args[4];
            }

            // DLLを呼び出す
            // Call DLL...
            // 指定したトラックの磁気コーデック設定値の設定
            bool[] write_enable = new bool[] {
                (target & (1 << 0)) != 0 ? (!string.IsNullOrEmpty(buff1)) : false,
                (target & (1 << 1)) != 0 ? (!string.IsNullOrEmpty(buff2)) : false,
                (target & (1 << 2)) != 0 ? (!string.IsNullOrEmpty(buff3)) : false,
                (target & (1 << 3)) != 0 ? (!string.IsNullOrEmpty(buff4)) : false
            };
            // A track is written only when its bit is set and its data is non-empty. For example,
            // target 5 with buff1 "A" and buff3 "" writes track 1 only.
            ret = smart.MagSetAllBuffer(
                write_enable[0], buff1,
                write_enable[1], buff2,
                write_enable[2], buff3,
                write_enable[3], buff4);
            if (ret != Lib.DLS_SUCCESS) {
                // For SMART52 only, a wait timeout from the write is reported as success with a
                // console note. The read-back below is not run in that case.
                if (DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART52 && ret == ErrorCode.SM_F_WAITTIMEOUT) {
                    console_msg = "Timeout occured";
                    // SMART-52のみ、タイムアウトしていたとしても、書き込みは成功しているはず。
                    return Lib.DLS_SUCCESS;
                }
                console_msg = "failed";
                return ret;
            }

            int[] tracksizes = new int[4];
            int retry_count = 3;
            int interval_ms = 50;
            // The read-back runs three times, 50 ms apart, for at least 150 ms in all, and any
            // failed read returns at once. It reads only the tracks enabled for writing, into
            // buff1 to buff4, replacing the written strings. The value returned is the result of
            // the last read.
            for (int retry = 0; retry < retry_count; retry++) {
                ret = smart.MagGetAllBuffer(write_enable[0], ref buff1,
                                           write_enable[1], ref buff2,
                                           write_enable[2], ref buff3,
                                           write_enable[3], ref buff4,
                                           ref tracksizes);
                if (ret != Lib.DLS_SUCCESS) {
                    console_msg = "verify failed";
                    return ret;
                }
                // ここは固定ウェイト
                System.Threading.Thread.Sleep(interval_ms);
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SystemProcessTimeoutの値を取得し必要なら設定を変更する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <param name="ctx">実行時のコンテキスト</param>
        /// <returns>処理の結果</returns>
        public uint NetConnectAndApplyTimeout(
            JsonArray func_args,
            ref string console_msg,
            CommandContext ctx)
        {
            SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT service_config;

            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 引数を取り出す
            // Extract each argument.
            string pw = "";                             // Net接続のパスワード Password for Net connection
            if (args_length > 0 && func_args[0] != null) {
                pw = (string)func_args[0];
            }
            string id = device_session.NetId ?? "admin";
            // The password is kept in the session because the later *WithConnection methods take
            // no password argument and read it from there.
            device_session.NetPassword = pw;

            // The connection is made before the USB check. USB and USBNET links are therefore
            // still connected; they only skip the timeout setup and return success with a warning.
            ret = ConnectNetServer(pw, null);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            // USBは常タイムアウト無しのため関数を終了
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "warning : can't check network timeout";
                return ret;
            }

            service_config = new SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT();

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetSvcConfig(id, pw, ref service_config));
            // A close failure is checked first, so it is the error reported even when the connect
            // or the call also failed. Every Net method below uses the same order.
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Get Service Config failed";
                return exec_ret;
            }


            // SMART_SERVICE_CONFIG_VER2_ALTのnet_sdk_timeoutの値を取得し、その半分の値をキュー送信の間隔にする
            // Retrieve the net_sdk_timeout value from SMART_SERVICE_CONFIG_VER2_ALT and use half of that value as the queue transmission interval.
            // If the Net send interval is larger than the timeout period,
            // the NET transmission will result in a timeout, so the send interval is set to half of the timeout period.
            int rest_timeout = service_config.net_sdk_timeout;
            // Integer division rounds down, so a timeout of 30 gives 15 and 7 gives 3. A timeout
            // of 0 or 1 gives an interval of 0. The unit is whatever net_sdk_timeout uses.
            int keepalive_interval = rest_timeout / 2;

            // Restのネット通信タイムアウトの半分の間隔でGetStatusのキュー送信を行うよう設定する
            // Configure the system to send GetStatus in the queue at an interval half of the Rest network communication timeout.
            ctx.ClientCtx.NetKeepAlive.SetInterval(keepalive_interval);

            // 常正常のため、関数の最後で終了
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SYSTEM_CONFIGの値を取得する
        /// Connect to the Smart Station network device via NET and retrieve the value of SMART_SYSTEM_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ Input Parameters</param>
        /// <param name="func_result">出力結果を入れるバッファ Buffer for outputting results</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ Buffer containing text for console output</param>
        /// <returns>処理の結果</returns>
        public uint NetGetSysConfigWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            SC2.SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT system_config;

            uint ret = Lib.DLS_SUCCESS;

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            // The ID and password come from the session, and func_args is not read. In this file
            // only NetConnectAndApplyTimeout stores NetPassword. A null in the session falls back
            // to a fixed default.
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            system_config = new SC2.SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT();

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetSysConfig(id, pw, ref system_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }

            // The struct is serialized and parsed back so that a field can be added. "version" is
            // set after the struct's own properties and replaces any property of the same name.
            var ret_json = JsonNode.Parse(JsonSerializer.Serialize(system_config)).AsObject();
            ret_json["version"] = 2;    // 2:ver2_alt
            func_result = ret_json.ToJsonString();
            console_msg = "[" + JoinJsonValues(ret_json, ", ") + " ]"; // 文字長整合
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SYSTEM_CONFIGの値を設定する
        /// Connect to the Smart Station network device via NET and set the value of SMART_SYSTEM_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetSetSysConfigWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // The clone keeps RemoveAt from changing the caller's func_args. Element 0 is dropped
            // and the rest is deserialized as the struct. An empty func_args makes RemoveAt throw.
            var setData = (JsonArray)func_args.DeepClone();
            setData.RemoveAt(0);
            var system_config = JsonSerializer.Deserialize<SC2.SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT>(setData);

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetSetSysConfig(id, pw, system_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SERVICE_CONFIGの値を取得する
        /// Connect to the Smart Station network device via NET and retrieve the value of SMART_SERVICE_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetSvcConfigWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT service_config;

            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                // USB and USBNET links are rejected before any connection attempt, each setter and
                // getter with its own error code.
                console_msg = "failed : not allowed for usb connection";
                return AdditionalError.SM_F_NETGETSVCCFGERROR;
            }
            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            service_config = new SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT();

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetSvcConfig(id, pw, ref service_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }

            var ret_json = JsonNode.Parse(JsonSerializer.Serialize(service_config)).AsObject();
            ret_json["version"] = 2;    // 2:ver2_alt
            func_result = ret_json.ToJsonString();
            console_msg = "[" + JoinJsonValues(ret_json, ", ") + " ]"; // 文字長整合
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SERVICE_CONFIGの値を設定する
        /// Connect to the Smart Station network device via NET and set the value of SMART_SERVICE_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetSetSvcConfigWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return AdditionalError.SM_F_NETSETSVCCFGERROR;
            }
            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // As in NetSetSysConfigWithConnection, the first element is dropped from a clone
            // before deserializing.
            var setData = (JsonArray)func_args.DeepClone();
            setData.RemoveAt(0);
            var service_config = JsonSerializer.Deserialize<SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT>(setData);

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetSetSvcConfig(id, pw, service_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_OCP_CONFIGの値を取得する
        /// Connect to the Smart Station network device via NET and retrieve the value of SMART_OCP_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetOCPConfigWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            SC2.SmartComm2.SMART_OCP_CONFIG_VER3_ALT ocp_config;

            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return 0x80000307;
            }

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            ocp_config = new SC2.SmartComm2.SMART_OCP_CONFIG_VER3_ALT();

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetOcpConfig(id, pw, ref ocp_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }




            var ret_json = JsonNode.Parse(JsonSerializer.Serialize(ocp_config)).AsObject();
            // The OCP object is tagged 3, unlike the 2 used for the system and service configs.
            ret_json["version"] = 3;    // 3:*alt
            func_result = ret_json.ToJsonString();
            console_msg = "[" + JoinJsonValues(ret_json, ", ") + " ]"; // 文字長整合
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_OCP_CONFIGの値を設定する
        /// Connect to the Smart Station network device via NET and set the value of SMART_OCP_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetSetOCPConfigWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return 0x80000308;
            }

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            var setData = (JsonArray)func_args.DeepClone();
            setData.RemoveAt(0);
            var ocp_config = JsonSerializer.Deserialize<SC2.SmartComm2.SMART_OCP_CONFIG_VER3_ALT>(setData);

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetSetOcpConfig(id, pw, ocp_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_CERTIFICATE_CONFIGの値を取得する
        /// Connect to the Smart Station network device via NET and retrieve the value of SMART_CERTIFICATE_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetCertConfigWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            SC2.SmartComm2.SMART_CERTIFICATE_CONFIG cert_config;

            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return 0x80000307;
            }
            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";
            cert_config = new SC2.SmartComm2.SMART_CERTIFICATE_CONFIG();
            // The service array is allocated with two entries before the call. This method uses
            // ExecuteWithNetConnection2, which takes no ID or password, unlike the ID-based Net
            // methods.
            cert_config.service = new SC2.SmartComm2.CERT_SERVICE[2];

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection2(() => smart.NetGetCertConfig(ref cert_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }




            var ret_json = JsonNode.Parse(JsonSerializer.Serialize(cert_config)).AsObject();
            func_result = ret_json.ToJsonString();
            console_msg = "[" + JoinJsonValues(ret_json, ", ") + " ]"; // 文字長整合
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_CERTIFICATE_CONFIGの値を設定する
        /// Connect to the Smart Station network device via NET and set the value of SMART_CERTIFICATE_CONFIG.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetSetCertConfigWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return 0x80000308;
            }
            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // Unlike the other Net setters, the whole of func_args is deserialized, with no
            // leading element removed.
            var cert_config = JsonSerializer.Deserialize<SC2.SmartComm2.SMART_CERTIFICATE_CONFIG>(func_args);


            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection2(() => smart.NetSetCertConfig(cert_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }


        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SOTI_CONFIGの値を取得する
        /// ※V3.8.1よりAgentから設定するようになりました。Netdevice.exeに設定してください
        /// Connect to the Smart Station network device via NET and retrieve the value of SMART_SOTI_CONFIG.
        /// ※ Since V3.8.1 it is set from Agent. Please set it in Netdevice.exe.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetSotiConfigWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            SC2.SmartComm2.SMART_SOTI_CONFIG_VER1 soti_config;

            uint ret = Lib.DLS_SUCCESS;

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return 0x80000307;
            }
            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            soti_config = new SC2.SmartComm2.SMART_SOTI_CONFIG_VER1();

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetSotiConfig(id, pw, ref soti_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }




            var ret_json = JsonNode.Parse(JsonSerializer.Serialize(soti_config)).AsObject();
            ret_json["version"] = 1;    // 1:ver1
            func_result = ret_json.ToJsonString();
            console_msg = "[" + JoinJsonValues(ret_json, ", ") + " ]"; // 文字長整合
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、SMART_SOTI_CONFIGの値を設定する
        /// ※V3.8.1よりAgentから設定するようになりました。Netdevice.exeに設定してください
        /// Connect to the Smart Station network device via NET and set the value of SMART_SOTI_CONFIG.
        /// ※ Since V3.8.1 it is set from Agent. Please set it in Netdevice.exe.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetSetSotiConfigWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                // The credentials are read before the USB check here. The order has no effect
                // because nothing is sent before the check.
                console_msg = "failed : not allowed for usb connection";
                return 0x80000308;
            }

            var setData = (JsonArray)func_args.DeepClone();
            setData.RemoveAt(0);
            var soti_config = JsonSerializer.Deserialize<SC2.SmartComm2.SMART_SOTI_CONFIG_VER1>(setData);

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetSetSotiConfig(id, pw, soti_config));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、Smart局ネットワーク機器に登録された全ユーザーIDをユーザーID取得結果格納バッファの返す
        /// Connect to the Smart Station network device via NET and return all user IDs registered in the Smart Station network device in the user ID acquisition result storage buffer.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetUserListWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // USBは許可しません
            if (IsConnectType(ConnectOption.USB) || IsConnectType(ConnectOption.USBNET)) {
                console_msg = "failed : not allowed for usb connection";
                return AdditionalError.SM_F_NETLISTUSERERROR;
            }

            string str_userlist = "";

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetUserList(id, pw, ref str_userlist));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }

            // ユーザーID取得結果格納バッファから改行区切りで分割してstring[]に分割して格納する
            string[] arr_userlist = str_userlist.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            func_result = JsonSerializer.Serialize(arr_userlist);
            return ret;
        }

        /// <summary>
        /// Smart局ネットワーク機器に新規ユーザーIDとパスワードを登録する
        /// Register a new user ID and password on the Smart Station network device.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetAddUserWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 引数を取り出す
            // Extract each argument.
            string addid = "user";
            string addpw = "user";
            if (args_length > 0 && func_args[0] != null) {
                addid = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {
                addpw = (string)func_args[1];
            }
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetAddUser(id, pw, addid, addpw));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワーク機器に登録済みのユーザーIDを削除する
        /// Deletes a registered user ID from the Smart Station network device.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetDeleteUserWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 引数を取り出す
            // Extract each argument.
            string delid = "user";
            if (args_length > 0 && func_args[0] != null) {
                delid = (string)func_args[0];
            }
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetDeleteUser(id, pw, delid));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、Smart局ネットワークデバイスのファームウェアのバージョン情報を取得し返す
        /// Connect to the Smart Station network device via NET, and retrieve and return the version information of the firmware of the Smart Station network device.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetGetVersionWithConnection(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;

            // 引数を取り出す
            // Extract each argument.
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            // CS本体の場合は、操作対象から除外するためダミー値を返す
            if (DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_UNKNOWN || DeviceCtx.DeviceGroup == CSC2.SMART_DEVGROUP.GROUP_SMART50) {
                // The UNKNOWN and SMART50 groups get placeholder strings without any network
                // connection, and the method still returns success.
                var ret_obj_cs = new JsonObject() {
                    { "os", "os" },    // OS名称（Smart局ネットワーク機器）
                    { "fs", "fs" }     // FS名称（Smart局ネットワーク機器）
                };
                func_result = JsonSerializer.Serialize(ret_obj_cs);
                console_msg = "[ " + JoinJsonValues(ret_obj_cs, ", ") + " ]"; // 文字長整合
                return ret;
            }

            string os = "", fs = "";

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetGetVersion(id, pw, ref os, ref fs));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }




            // 各実行結果を出力用のデータに格納する
            // Store each execution result in the output data.
            var ret_obj = new JsonObject() {
                { "os", os },           // OS名称（Smart局ネットワーク機器）
                { "fs", fs }            // FS名称（Smart局ネットワーク機器）
            };
            func_result = JsonSerializer.Serialize(ret_obj);
            console_msg = "[ " + JoinJsonValues(ret_obj, ", ") + " ]"; // 文字長整合

            return ret;
        }

        /// <summary>
        /// Smart局ネットワークデバイスにNET接続して、Smart局ネットワークデバイスに登録済みのユーザーのパスワードを変更する
        /// Connect to the Smart Station network device via NET and change the password of the user registered on the Smart Station network device.
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint NetChangePasswordWithConnection(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 引数を取り出す
            // Extract each argument.
            string chgid = "user";
            string chgpw = "user";
            if (args_length > 0 && func_args[0] != null) {
                chgid = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {
                chgpw = (string)func_args[1];
            }
            string pw = ""; // Net接続のパスワード Password for Net connection
            string id = device_session.NetId ?? "admin";
            pw = device_session.NetPassword ?? "admin";

            var (connect_ret, close_ret, exec_ret) = ExecuteWithNetConnection(() => smart.NetChangePassword(id, pw, chgid, chgpw));
            if (close_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Close failed";
                return close_ret;
            }
            if (connect_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Net Connect failed";
                return connect_ret;
            }
            if (exec_ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return exec_ret;
            }
            return ret;
        }

        /// <summary>
        /// ハードロック解除許可時間想定対応
        /// コマンド送信後、ステータスを最大5秒間確認して完了を待つ。
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint SetHWUnlockTime(
            JsonArray func_args,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // デフォルトのパスワードを設定
            string password = "000000";
            int unlockTime = 300;

            // 引数を取り出す
            // Extract each argument.
            if (args_length > 0 && func_args[0] != null) {
                password = (string)func_args[0];
            }
            if (args_length > 1 && func_args[1] != null) {
                unlockTime = (int)func_args[1];
            }

            // Both reads use slot 0 with an empty request. The buffers hold 1 word (4 bytes) and 4
            // words (16 bytes), the same word-to-byte rule used in GetDevParam2Seq.
            byte[] headResist = new byte[1 * 4];
            ret = smart.GetDevParam2(0, "", 136, ref headResist);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Get Head Resist failed";
                return ret;
            }

            byte[] cryptKey = new byte[4 * 4];
            ret = smart.GetDevParam2(0, "", 148, ref cryptKey);
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Get Crypt Key failed";
                return ret;
            }

            // The encrypted password fills exactly 16 bytes. That sets the offset of the unlock
            // time in the frame to 3 + 16 = 19.
            byte[] eNc_password = new byte[16];

            // パスワードを暗号化する
            EncPWKey(password, headResist, cryptKey, PBK_STRING, "INAINITIALVECTOR", ref eNc_password);

            byte[] sndbuf = new byte[] {
                (byte)JobType.ST_INASHIELD_HWUNLOCK, // ハードロック解除許可コマンド
                0x1B, // オプションコードなし
                0x00, // パティング
            };

            // The 128-byte buffer only has to hold the header, the encrypted block and the unlock
            // time bytes. cmd_len limits what is sent, so the unused tail never goes to the
            // device.
            byte[] sndbuf2 = new byte[128]; // 新しい配列のサイズを計算

            int cmd_len = 0;
            Array.Copy(sndbuf, 0, sndbuf2, 0, sndbuf.Length); // バッファ[0～2]の内容をコピー
            Array.Copy(eNc_password, 0, sndbuf2, sndbuf.Length, eNc_password.Length); // eNc_passwordの値を連結

            // 解除許可時間をバイト配列に変換して連結
            byte[] unlocktimeByte = Lib.SplitIntToBytes(unlockTime);
            Array.Copy(unlocktimeByte, 0, sndbuf2, sndbuf.Length + eNc_password.Length, unlocktimeByte.Length);

            // If SplitIntToBytes yields 4 bytes, this is 3 + 16 + 4 = 23 bytes.
            cmd_len = sndbuf.Length + eNc_password.Length + unlocktimeByte.Length;

            // Status is cleared before sending, so the bits polled afterward come from this
            // command rather than from earlier operations.
            ret = smart.ClearStatus();
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Clear Status failed";
                return ret;
            }

            ret = smart.CmdSend(sndbuf2, cmd_len);

            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed : Send Command failed";
                return ret;
            } else if (ret == Lib.DLS_SUCCESS) {
                // 動作完了まで待機
                // Wait until operation is completed
                // ここは固定ウェイト
                System.Threading.Thread.Sleep(100);

                // 完了待ち開始
                DateTime startTime = DateTime.UtcNow; // 開始時刻を取得
                // The 5-second limit is measured from after the initial 100 ms wait. The whole
                // wait can therefore reach about 5.1 seconds plus the time spent in status calls.
                int timeOutMs = 5000;                    // タイムアウトを5秒に設定

                while (ret == Lib.DLS_SUCCESS) { // 動作完了まで待機
                    System.Threading.Thread.Sleep(50);
                    if ((DateTime.UtcNow - startTime) >= TimeSpan.FromMilliseconds(timeOutMs)) {
                        ret = ErrorCode.SM_F_WAITTIMEOUT; // フラグをタイムアウトに変更
                        break;
                    }

                    ulong[] status = new ulong[2];
                    // Polling continues while the status[0] bit tested here is set. Once it
                    // clears, status[1] decides the outcome. A failed GetStatus81 ends the loop
                    // and returns its own error code.
                    ret = smart.GetStatus81(status);
                    if (ret == Lib.DLS_SUCCESS && (status[0] & 0x0800000000000000ul) == 0) {
                        // system_requiredビットが0の場合の処理
                        if ((status[1] & 0x0008000000000000ul) != 0) {
                            // DLS_FILMJAM_IN_UNIT_ERR
                            ret = 0x8000020F;
                            break;
                        }
                        // If this status[1] bit is clear, the loop ends with success. If it is
                        // set, the same 0x8000020F code as the film jam case is returned.
                        if ((status[1] & 0x01000000ul) == 0) {
                            break;
                        }
                        // DLS_INTRUSION_DETECTED_WARN
                        ret = 0x8000020F;
                        break;
                    }
                }
            }
            // The timeout and both status errors all reach this point with ret already set.
            if (ret != Lib.DLS_SUCCESS) {
                console_msg = "failed";
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// ICリーダーの電源を入れ、ICカードを挿入し、ATRを取得する
        /// </summary>
        /// <param name="func_args">入力パラメータ</param>
        /// <param name="func_result">出力結果を入れるバッファ</param>
        /// <param name="console_msg">コンソール出力用の文字列を入れるバッファ</param>
        /// <returns>処理の結果</returns>
        public uint ICPowerOn2(
            JsonArray func_args,
            ref string func_result,
            ref string console_msg)
        {
            uint ret = Lib.DLS_SUCCESS;
            int args_length = func_args.Count;

            // 各引数を取り出す
            // Extract each argument.
            int mode = 1;    // 初期化モード            Initialization mode
            if (args_length > 0 && func_args[0] != null) {                      // [0]：初期化モード          Initialization mode
                mode = (int)func_args[0];
            }

            // ネットワーク髄の時だけリトライ回数１
            int try_n = 10;
            // Over NET a single attempt is made. Other connection types get up to 10.
            if (IsConnectType(ConnectOption.NET)) {
                try_n = 1;
            }

            // ICカードの挿入が遅い場合があるため、リーダーより読み取られるまでリトライする
            for (int try_count = 0; try_count < try_n; try_count++) {
                string reader_name = "";
                ret = ICInitProcess(mode, ref reader_name);

                // ATRの取得
                if (ret == Lib.DLS_SUCCESS) {
                    byte[] ic_atr = new byte[64];
                    ret = ICContactProcess(mode, ref ic_atr);
                    // The ATR is stored whenever init succeeded, whether or not the contact step
                    // did. A later attempt that gets this far replaces it.
                    device_session.SetCardAtr(ic_atr);
                }

                // 正常の時はリトライ無し
                if (ret == Lib.DLS_SUCCESS) {
                    break;
                }
                // 最終のリトライでは無いとき０．４秒ごとにリトライする
                if (try_count + 1 < try_n) {
                    // Between attempts the reader is reset and the thread sleeps 400 ms. Ten
                    // attempts add up to 9 × 400 = 3.6 seconds of sleeping. The reset result is
                    // overwritten by the next attempt and is never returned.
                    ret = ICResetProcess(mode);
                    System.Threading.Thread.Sleep(400);
                }
            }

            // エラーが検出されました
            if (ret != Lib.DLS_SUCCESS) {
                // ret here comes from the last attempt only.
                console_msg = "failed";
                return ret;
            }
            return ret;
        }
    }
}

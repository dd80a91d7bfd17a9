using System;

namespace TelriRio
{
    /// <summary>
    /// NET 連線 keep-alive 決策：
    /// OpenDevice 啟動 timer / CloseDevice 停止 timer / 非 NET 一律不動。
    /// </summary>
    public static class NetKeepAlivePolicy
    {
        /// <summary>
        /// 依 isNetConnection / functionName / errorCode / hasKeepAlive 決定 keep-alive 時序動作。
        /// 規則：
        ///   !isNet                                       → None
        ///   functionName.Contains("OpenDevice")          → Start（errorCode 0=成功 / 非 0=失敗，皆啟動 timer）
        ///   functionName.Contains("CloseDevice")         → Stop
        ///   其它命令                                      → None
        /// </summary>
        public static NetKeepAliveAction Decide(
            bool isNetConnection, string functionName, uint errorCode, bool hasKeepAlive)
        {
            // Non-network connections never touch the timer, whatever the command.
            if (!isNetConnection)
            {
                return NetKeepAliveAction.None;
            }

            // Matching is by substring, so any name containing OpenDevice starts the timer;
            // OpenDevice is checked first, so a name containing both words gives Start. errorCode
            // and hasKeepAlive do not affect the result.
            if (!string.IsNullOrEmpty(functionName) && functionName.Contains("OpenDevice"))
            {
                return NetKeepAliveAction.Start;
            }
            if (!string.IsNullOrEmpty(functionName) && functionName.Contains("CloseDevice"))
            {
                return NetKeepAliveAction.Stop;
            }

            return NetKeepAliveAction.None;
        }
    }
}

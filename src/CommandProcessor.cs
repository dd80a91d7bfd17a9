/*
 * Sends a named command to a router on the SC2 or SC70 path while holding the client's
 * PrinterCommandSync lock, then asks NetKeepAlivePolicy whether to start or stop a NET keep-alive
 * timer. Dispatch and Dispatch70 follow the same sequence. They refuse work once the connection is
 * marked closed, and stop any running timer before an open or close command. After routing the
 * command, they store a new timer in ClientContext, or clear the timer and the current router.
 * CommandPayload carries the name and arguments in, and carries the writable result and console
 * text back out.
 */
using System;
using System.Text.Json.Nodes;

namespace TelriRio
{
    // ── CommandProcessor: 命令分派器 ──
    public class CommandProcessor : ICommandExecutor
    {
        /// <summary>
        /// Only the ShowPreview branch uses the window.
        /// </summary>
        private readonly MainWindow mainWindow;
        private readonly CommandContext ctx;
        private readonly IRouterFactory routerFactory;
        /// <summary>
        /// Caches the timer last read from or written to ClientContext; ClientContext.NetKeepAlive
        /// is the copy shared with the other dispatch path.
        /// </summary>
        private NetKeepAliveTimer netKeepAlive;

        public CommandProcessor(MainWindow mainWindow, CommandContext _ctx)
            : this(mainWindow, _ctx, new DefaultRouterFactory())
        {
        }

        public CommandProcessor(MainWindow mainWindow, CommandContext _ctx, IRouterFactory routerFactory)
        {
            this.mainWindow = mainWindow;
            this.ctx = _ctx;
            this.routerFactory = routerFactory;
        }

        public CommandProcessor(CommandContext _ctx) : this(_ctx, new DefaultRouterFactory())
        {
        }

        public CommandProcessor(CommandContext _ctx, IRouterFactory routerFactory)
        {
            this.ctx = _ctx;
            this.routerFactory = routerFactory;
        }

        public uint Dispatch(CommandPayload payload)
        {
            // The closed check, routing and timer changes all happen under this lock, so two
            // Dispatch calls on the same client cannot interleave.
            lock (ctx.ClientCtx.PrinterCommandSync)
            {
                // Once the connection is marked closed, every later command fails here, before any
                // router is created or touched.
                if (ctx.ClientCtx.DeviceConnectionClosed)
                {
                    throw new ObjectDisposedException("Printer connection");
                }

                uint u32_res_code = 0;
                var task_name = payload.func_name;
                var func_result = payload.func_result;

                // The old timer is stopped before routing, so a reopen that reaches Start below
                // never leaves it running beside the new one; matching is by substring, so any
                // name containing OpenDevice or CloseDevice counts.
                if (task_name.Contains("OpenDevice") || task_name.Contains("CloseDevice"))
                {
                    ctx.ClientCtx.NetKeepAlive?.Stop();
                }

                ICommandRouter router = routerFactory.GetOrCreateRouter(ctx, task_name);

                // Preview and export skip ExecuteCommand, so the result code stays 0 for them.
                // They apply only when the router implements the matching interface; otherwise the
                // command falls through to ExecuteCommand.
                if (task_name.Equals("ShowPreview") && router is IPreviewProvider preview_provider)
                {
                    // The refreshed result text goes only to ShowPreview; payload.func_result
                    // keeps its old value on this path.
                    var bms = preview_provider.GetPreviewBitmaps(ref func_result);
                    mainWindow.ShowPreview(bms, func_result);
                }
                else if (task_name.Equals("ExportCommandMap") && router is IExportMap export_map)
                {
                    export_map.ExportCommandMap();
                }
                else
                {
                    u32_res_code = router.ExecuteCommand(payload, ctx);
                }

                // ── [NET 連線維持] decision 委派給 NetKeepAlivePolicy ──
                // isNet 採用「SC、SC70 均判定」既有邏輯：SC 用 ConnectionType；SC70 用 GetConnType()==3（ConnectOption.NET）
                var device_ctx = ctx.ClientCtx.CurrentSc2DeviceSession?.Device;
                // When there is no SC2 session or device, is_net is false, and Decide then returns
                // None for every command.
                var is_net = device_ctx != null && device_ctx.ConnectionType == ConnectOption.NET;
                netKeepAlive = ctx.ClientCtx.NetKeepAlive;
                // Example: on a NET device, a name containing OpenDevice gives Start even when the
                // result code is nonzero; on a non-NET connection every name gives None.
                var keep_alive_action = NetKeepAlivePolicy.Decide(is_net, task_name, u32_res_code, netKeepAlive != null);
                if (keep_alive_action == NetKeepAliveAction.Start)
                {
                    // The delegate reads CurrentService each time it runs, so it follows later
                    // service changes, and it makes no call while the service is null.
                    netKeepAlive = new NetKeepAliveTimer(() => ctx.ClientCtx.CurrentService?.GetStatus(), ctx.ClientCtx.PrinterCommandSync);
                    ctx.ClientCtx.NetKeepAlive = netKeepAlive;
                    netKeepAlive.Start();
                }
                else if (keep_alive_action == NetKeepAliveAction.Stop)
                {
                    netKeepAlive?.Stop();
                    ctx.ClientCtx.NetKeepAlive = null;
                    ctx.ClientCtx.CurrentRouter = null;
                }

                return u32_res_code;
            }
        }

        /// <summary>
        /// Runs the same sequence for the SC70 path, with three differences: the router comes from
        /// GetOrCreateRouter70 without the task name, ExportCommandMap has no special branch, and
        /// NET is judged by CurrentService70.GetConnType().
        /// </summary>
        public uint Dispatch70(CommandPayload payload)
        {
            lock (ctx.ClientCtx.PrinterCommandSync)
            {
                if (ctx.ClientCtx.DeviceConnectionClosed)
                    throw new ObjectDisposedException("Printer connection");

                uint u32_res_code = 0;
                var task_name = payload.func_name;
                var func_result = payload.func_result;

                if (task_name.Contains("OpenDevice") || task_name.Contains("CloseDevice"))
                {
                    ctx.ClientCtx.NetKeepAlive?.Stop();
                }

                ICommandRouter router = routerFactory.GetOrCreateRouter70(ctx);

                if (task_name.Equals("ShowPreview") && router is IPreviewProvider preview_provider)
                {
                    var bms = preview_provider.GetPreviewBitmaps(ref func_result);
                    mainWindow.ShowPreview(bms, func_result);
                }
                else
                {
                    u32_res_code = router.ExecuteCommand(payload, ctx);
                }

                // ── [NET 連線維持] decision 委派給 NetKeepAlivePolicy ──
                // isNet 採用「SC、SC70 均判定」既有邏輯：SC 用 ConnectionType；SC70 用 GetConnType()==3（ConnectOption.NET）
                var isNet = ctx.ClientCtx.CurrentService70.GetConnType() == (uint)ConnectOption.NET;
                netKeepAlive = ctx.ClientCtx.NetKeepAlive;
                var keep_alive_action = NetKeepAlivePolicy.Decide(isNet, task_name, u32_res_code, netKeepAlive != null);
                if (keep_alive_action == NetKeepAliveAction.Start)
                {
                    netKeepAlive = new NetKeepAliveTimer(() => ctx.ClientCtx.CurrentService70?.GetStatus(), ctx.ClientCtx.PrinterCommandSync);
                    ctx.ClientCtx.NetKeepAlive = netKeepAlive;
                    netKeepAlive.Start();
                }
                else if (keep_alive_action == NetKeepAliveAction.Stop)
                {
                    netKeepAlive?.Stop();
                    ctx.ClientCtx.NetKeepAlive = null;
                    // Only the SC70 router is cleared here; the SC2 CurrentRouter is left
                    // unchanged.
                    ctx.ClientCtx.CurrentRouter70 = null;
                }

                return u32_res_code;
            }
        }
    }

    /// <summary>
    /// Carries one command through dispatch. The name and arguments are fixed, while func_result
    /// and console_msg stay writable and are read back by the caller after dispatch.
    /// </summary>
    public class CommandPayload
    {
        public readonly string func_name;
        public readonly JsonArray func_args;
        public string func_result;
        public string console_msg;

        public CommandPayload(string func_name, JsonArray func_args, string func_result = "", string console_msg = "")
        {
            this.func_name = func_name;
            this.func_args = func_args;
            this.func_result = func_result;
            this.console_msg = console_msg;
        }
    }
}

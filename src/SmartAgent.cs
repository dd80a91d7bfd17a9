using System;
using System.Text.Json.Nodes;

namespace TelriRio
{
    // =========================================================================
    // Service commands
    // All return a uint status. Out params via ref/out.
    // =========================================================================
    public static class ServiceCall
    {
        // String args (no output)
        public delegate uint OpMsg(JsonArray args, ref string msg);
        public static uint Call(OpMsg op, out string msg, params object[] args)
        {
            msg = "";
            // Arguments keep their call order as array positions.
            return op(JsonArgs.Of(args), ref msg);
        }

        // String out: (args, OUT result, OUT msg)
        public delegate uint OpResult(JsonArray args, ref string result, ref string msg);
        public static uint Call(OpResult op, out string result, out string msg, params object[] args)
        {
            // Out parameters must be assigned before they can be passed by ref, so handlers always
            // start from empty strings or false.
            result = ""; msg = "";
            return op(JsonArgs.Of(args), ref result, ref msg);
        }

        // IsOpen bool: (args, OUT IsOpen, OUT msg)
        public delegate uint OpOpen(JsonArray args, ref bool isOpen, ref string msg);
        public static uint Call(OpOpen op, out bool isOpen, out string msg, params object[] args)
        {
            isOpen = false; msg = "";
            return op(JsonArgs.Of(args), ref isOpen, ref msg);
        }

        /// <summary>Dispatch a message+context command. Usage: ServiceCall.Call(op, ctx, out msg, args)</summary>
        public delegate uint OpMsgCtx(JsonArray args, ref string msg, CommandContext ctx);
        public static uint Call(OpMsgCtx op, CommandContext ctx, out string msg, params object[] args)
        {
            msg = ""; return op(JsonArgs.Of(args), ref msg, ctx);
        }
    }

    public static class JsonArgs
    {
        public static JsonArray Of(params object[] values)
        {
            var arr = new JsonArray();
            // An explicit null for the params array yields an empty array instead of throwing.
            if (values == null) return arr;
            foreach (var v in values)
                arr.Add(v is JsonNode n ? n : JsonValue.Create(v));
            return arr;
        }
    }
}

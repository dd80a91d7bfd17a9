/*
 * Routes named commands to SmartComm70Service methods through a dictionary built once in the
 * constructor. ExecuteCommand looks up payload.func_name and calls the stored delegate with the
 * argument list its type declares, passing console_msg and func_result by reference. On success
 * the message is then prefixed with the command name. A handler exception becomes SM_FAIL after
 * the client's current device is closed, and an unknown name becomes SM_F_NOTSUPPORTYET without
 * any call.
 */
using System.Text.Json.Nodes;

namespace TelriRio
{
    //a single command table
    //delegate-based command router
    //writes into payload.console_msg and payload.func_result
    public class SmartComm70Router : ICommandRouter, IPreviewProvider
    {
        /// <summary>
        /// Every delegate in CommandMap is bound to this one instance.
        /// </summary>
        private readonly SmartComm70Service smart70_service;

        /// <summary>
        /// ExecuteCommand switches on these private delegate types, so a handler's signature must
        /// match one of the four for the cast at registration to compile.
        /// </summary>
        private delegate uint JsonArrayOperation(
                JsonArray func_args,
                ref string console_msg);

        private delegate uint JsonArrayOperationWithContext(
                JsonArray func_args,
                ref string console_msg,
                CommandContext ctx);

        private delegate uint JsonArrayOperationWithResult(
                JsonArray func_args,
                ref string func_result,
                ref string console_msg);
        /// <summary>
        /// Carries both the result string and the context; no handler registered here uses this
        /// kind or the context-only one.
        /// </summary>
        private delegate uint JsonArrayOperationWithResultAndContext(
                JsonArray func_args,
                ref string func_result,
                ref string console_msg,
                CommandContext ctx);


        /// <summary>
        /// Field initializers run before the constructor body, so the prefix is already set when
        /// RegisterHandlers builds keys such as "SmartCardEject".
        /// </summary>
        string func_header = "Smart";


        /// <summary>
        /// Uses Add, so a repeated name throws ArgumentException in the constructor instead of
        /// replacing an entry.
        /// </summary>
        private void RegisterHandlers() {
            CommandMap.Add(func_header + "CardEject", (JsonArrayOperation)smart70_service.CardEject);
            CommandMap.Add(func_header + "CardEjectBin", (JsonArrayOperation)smart70_service.CardEjectBin);
            CommandMap.Add(func_header + "CardIn", (JsonArrayOperation)smart70_service.CardIn);
            CommandMap.Add(func_header + "CardMove", (JsonArrayOperation)smart70_service.CardMove);
            CommandMap.Add(func_header + "CardMovePosition", (JsonArrayOperation)smart70_service.CardMovePosition);
            CommandMap.Add(func_header + "CardMoveRF", (JsonArrayOperation)smart70_service.CardMoveRF);
            CommandMap.Add(func_header + "CheckSpoolPrint", (JsonArrayOperation)smart70_service.CheckSpoolPrint);
            CommandMap.Add(func_header + "DCLCloseDevice", (JsonArrayOperation)smart70_service.DCLCloseDevice);
            CommandMap.Add(func_header + "DCLOpenDevice", (JsonArrayOperation)smart70_service.DCLOpenDevice);
            CommandMap.Add(func_header + "DrawImage", (JsonArrayOperation)smart70_service.DrawImage);
            CommandMap.Add(func_header + "DrawText", (JsonArrayOperation)smart70_service.DrawText);
            CommandMap.Add(func_header + "GetDeviceList", (JsonArrayOperationWithResult)smart70_service.GetDeviceList);
            CommandMap.Add(func_header + "GetModules", (JsonArrayOperationWithResult)smart70_service.GetModules);
            CommandMap.Add(func_header + "GetRibbonRemain", (JsonArrayOperationWithResult)smart70_service.GetRibbonRemain);
            CommandMap.Add(func_header + "GetStatus", (JsonArrayOperationWithResult)smart70_service.GetStatus);
            CommandMap.Add(func_header + "IsOpened", (JsonArrayOperationWithResult)smart70_service.IsOpened);
            CommandMap.Add(func_header + "IsReadyInsertJob", (JsonArrayOperation)smart70_service.IsReadyInsertJob);
            CommandMap.Add(func_header + "IsReadySpoolPrint", (JsonArrayOperation)smart70_service.IsReadySpoolPrint);
            CommandMap.Add(func_header + "IsReadyToEject", (JsonArrayOperation)smart70_service.IsReadyToEject);
            CommandMap.Add(func_header + "ManualMode", (JsonArrayOperation)smart70_service.ManualMode);
            CommandMap.Add(func_header + "ManualModeOff", (JsonArrayOperation)smart70_service.ManualModeOff);
            CommandMap.Add(func_header + "ManualModeOn", (JsonArrayOperation)smart70_service.ManualModeOn);
            CommandMap.Add(func_header + "PrintJob", (JsonArrayOperation)smart70_service.PrintJob);
            CommandMap.Add(func_header + "RFCardTest", (JsonArrayOperation)smart70_service.RFCardTest);
            CommandMap.Add(func_header + "RFPowerOff", (JsonArrayOperation)smart70_service.RFPowerOff);
            // RFPowerOn returns a result while RFPowerOff only reports a message, so the two
            // halves of the pair use different delegate kinds.
            CommandMap.Add(func_header + "RFPowerOn", (JsonArrayOperationWithResult)smart70_service.RFPowerOn);
            CommandMap.Add(func_header + "RFValidation", (JsonArrayOperationWithResult)smart70_service.RFValidation);
            CommandMap.Add(func_header + "ReleasePreemption", (JsonArrayOperation)smart70_service.ReleasePreemption);
            CommandMap.Add(func_header + "RequestPreemption", (JsonArrayOperation)smart70_service.RequestPreemption);
            CommandMap.Add(func_header + "SBSEnd", (JsonArrayOperation)smart70_service.SBSEnd);
            CommandMap.Add(func_header + "SBSStart", (JsonArrayOperation)smart70_service.SBSStart);
            CommandMap.Add(func_header + "SetFinCallback", (JsonArrayOperation)smart70_service.SetFinCallback);
            CommandMap.Add(func_header + "SetPrinterSettings", (JsonArrayOperation)smart70_service.SetPrinterSettings);
            CommandMap.Add(func_header + "SpoolPrint", (JsonArrayOperation)smart70_service.SpoolPrint);
            CommandMap.Add(func_header + "WaitJobFinished", (JsonArrayOperation)smart70_service.WaitJobFinished);
            CommandMap.Add(func_header + "RFTransmit", (JsonArrayOperationWithResult)smart70_service.RFTransmit);
            CommandMap.Add(func_header + "GetVRInfo", (JsonArrayOperationWithResult)smart70_service.GetVRInfo);
            CommandMap.Add(func_header + "InitPrinter", (JsonArrayOperation)smart70_service.InitPrinter);
            CommandMap.Add(func_header + "PrintInitialized", (JsonArrayOperation)smart70_service.PrintInitialized);
            CommandMap.Add(func_header + "ICPowerOn", (JsonArrayOperationWithResult)smart70_service.ICPowerOn);
            CommandMap.Add(func_header + "ICPowerOff", (JsonArrayOperation)smart70_service.ICPowerOff);
            CommandMap.Add(func_header + "ICGetATR", (JsonArrayOperationWithResult)smart70_service.ICGetATR);
            CommandMap.Add(func_header + "ICTransmit", (JsonArrayOperationWithResult)smart70_service.ICTransmit);
        }

        /// <summary>
        /// Keyed with the default comparer, so lookups are case-sensitive and "smartgetstatus" is
        /// not found.
        /// </summary>
        public readonly Dictionary<string, Delegate> CommandMap = new Dictionary<string, Delegate>();


        public SmartComm70Router(SmartComm70Service _smart70_service) {
            smart70_service = _smart70_service;
            RegisterHandlers();
        }


        /// <summary>
        /// A successful call returns whatever the handler returned, nonzero codes included; the
        /// router's own codes are SM_FAIL and SM_F_NOTSUPPORTYET.
        /// </summary>
        public uint ExecuteCommand(CommandPayload payload, CommandContext ctx) {
            uint return_code = 0;
            if (CommandMap.ContainsKey(payload.func_name)) {
                try {
                    Delegate func = CommandMap[payload.func_name];

                    // The runtime delegate type picks the argument list; a delegate of any other
                    // type matches no case, so nothing is called and return_code stays 0.
                    switch (func) {
                        case JsonArrayOperation f: 
                            // Passing by ref requires console_msg and func_result to be fields of
                            // the payload, and the handler writes into them directly.
                            return_code = f(payload.func_args, ref payload.console_msg); 
                            break;
                        case JsonArrayOperationWithResult rf: 
                            return_code = rf(payload.func_args, ref payload.func_result, ref payload.console_msg); 
                            break;
                        case JsonArrayOperationWithContext cf: 
                            return_code = cf(payload.func_args, ref payload.console_msg, ctx);
                            break;
                        case JsonArrayOperationWithResultAndContext crf: 
                            return_code = crf(payload.func_args, ref payload.func_result, ref payload.console_msg, ctx);
                            break;
                    }
                }
                catch (Exception e) {
                    // Any message the handler had written is replaced by the exception message,
                    // e.g. "SmartPrintJob : " followed by that message.
                    payload.console_msg = payload.func_name + " : " + e.Message;
                    // Closes whatever device the client's current 70 service holds before failure
                    // is reported; the call is skipped when there is no such service.
                    ctx.ClientCtx.CurrentService70?.DCLCloseDevice();
                    return Return.SM_FAIL;
                }
                // Only a dispatched call gets this prefix: a handler message "OK" from
                // SmartGetStatus becomes "SmartGetStatus OK".
                payload.console_msg = payload.func_name + " " + payload.console_msg;
                return return_code;
            }
            else {
                payload.console_msg = payload.func_name + " is not supported by the agent";
                return ErrorCode.SM_F_NOTSUPPORTYET;
            }
        }

        /// <summary>
        /// Passes straight through to the service, which fills console_error.
        /// </summary>
        public System.Drawing.Bitmap[] GetPreviewBitmaps(ref string console_error) {
            return smart70_service.GetPreviewBitmaps(ref console_error);
        }
    }
}

/*
 * Maps command names received from clients onto methods of an SC2CoreService and runs them. Once
 * common_service and func_header are set, RegisterCore fills CommandMap with delegates keyed by
 * func_header plus a command name. ExecuteCommand looks up payload.func_name and picks the call
 * shape from the delegate's type. It then passes the payload's argument array and by-ref output
 * strings, and returns the uint status. The map, header and service are per-instance state shared
 * by these steps, so registration has to finish before commands are executed.
 */
namespace TelriRio
{
    using global::TelriRio.Protocol;
    using System.Text.Json.Nodes;

    public abstract class SC2CoreRouter : ICommandRouter
    {
        //Dictionary holds a map from func_name -> function
        protected readonly Dictionary<string, Delegate> CommandMap = new();

        /// <summary>
        /// Service whose instance methods are bound when RegisterCore runs. It must be assigned
        /// first, because binding a delegate to a method of a null reference throws. Replacing it
        /// later does not rebind delegates already stored in CommandMap.
        /// </summary>
        protected SC2CoreService common_service;
        /// <summary>
        /// Prefix joined to every command name in RegisterCore. With a header of "P_", the text
        /// command is stored under "P_DrawText" and a client must send that full string. A null
        /// header concatenates as nothing, leaving bare names.
        /// </summary>
        protected string func_header;

        /// <summary>
        /// Hook for the commands a concrete router adds on top of the core set. Nothing in this
        /// class calls it, so the subclass decides when it runs relative to RegisterCore. Any key
        /// it adds that RegisterCore also adds makes Dictionary.Add throw.
        /// </summary>
        protected abstract void RegisterSpecific();

        /// <summary>
        /// Registers the core command set by wrapping each service method in the delegate type that
        /// matches its signature. Dictionary.Add throws on a duplicate key. Calling this twice on
        /// one instance, or after a subclass has already added one of these names, stops partway
        /// through and leaves the earlier entries in place.
        /// </summary>
        protected void RegisterCore() {
            // The Compat drawing commands sit beside the plain DrawBarcode, DrawImage, DrawLine,
            // DrawRect and DrawText entries further down, and each name is bound to its own
            // service method.
            CommandMap.Add(func_header + "DrawBarcodeCompat", new JsonArrayOperation(common_service.DrawBarcodeCompat));
            // This is the only entry registered with the context-only shape. DrawImageCompat
            // receives the CommandContext but has no func_result to fill.
            CommandMap.Add(func_header + "DrawImageCompat", new JsonArrayOperationWithContext(common_service.DrawImageCompat));
            CommandMap.Add(func_header + "DrawLineCompat", new JsonArrayOperation(common_service.DrawLineCompat));
            CommandMap.Add(func_header + "DrawRectCompat", new JsonArrayOperation(common_service.DrawRectCompat));
            CommandMap.Add(func_header + "DrawTextCompat", new JsonArrayOperation(common_service.DrawTextCompat));
            CommandMap.Add(func_header + "AutoLaminate", new JsonArrayOperation(common_service.AutoLaminate));
            CommandMap.Add(func_header + "CardEject", new JsonArrayOperation(common_service.CardEject));
            CommandMap.Add(func_header + "CardEjectBin", new JsonArrayOperation(common_service.CardEjectBin));
            CommandMap.Add(func_header + "CardIn", new JsonArrayOperation(common_service.CardIn));
            CommandMap.Add(func_header + "CardInBack", new JsonArrayOperation(common_service.CardInBack));
            CommandMap.Add(func_header + "CardMoveRF", new JsonArrayOperation(common_service.CardMoveRF));
            CommandMap.Add(func_header + "CardOut2", new JsonArrayOperation(common_service.CardOut2));
            // CardEject2 is a second key bound to the same CardOut2 method, so both names run
            // identical code.
            CommandMap.Add(func_header + "CardEject2", new JsonArrayOperation(common_service.CardOut2));
            CommandMap.Add(func_header + "CardOutBack", new JsonArrayOperation(common_service.CardOutBack));
            CommandMap.Add(func_header + "ClearStatus", new JsonArrayOperation(common_service.ClearStatus));
            CommandMap.Add(func_header + "CloseDocument", new JsonArrayOperation(common_service.CloseDocument));
            CommandMap.Add(func_header + "CloudLogin", new JsonArrayOperation(common_service.CloudLogin));
            CommandMap.Add(func_header + "DCLOpenDevice", new JsonArrayOperation(common_service.DCLOpenDevice));
            CommandMap.Add(func_header + "DCLCloseDevice", new JsonArrayOperation(common_service.DCLCloseDevice));
            CommandMap.Add(func_header + "DCLPrint", new JsonArrayOperation(common_service.DCLPrint));
            CommandMap.Add(func_header + "DoPrint", new JsonArrayOperation(common_service.DoPrint));
            CommandMap.Add(func_header + "DoCleaning", new JsonArrayOperation(common_service.DoCleaning));
            CommandMap.Add(func_header + "DrawBarcode", new JsonArrayOperation(common_service.DrawBarcode));
            CommandMap.Add(func_header + "DrawImage", new JsonArrayOperation(common_service.DrawImage));
            CommandMap.Add(func_header + "DrawImage2", new JsonArrayOperation(common_service.DrawImage2));
            CommandMap.Add(func_header + "DrawLine", new JsonArrayOperation(common_service.DrawLine));
            CommandMap.Add(func_header + "DrawRect", new JsonArrayOperation(common_service.DrawRect));
            CommandMap.Add(func_header + "DrawText", new JsonArrayOperation(common_service.DrawText));
            // Query commands use the result shape. The service writes its answer into func_result
            // through the ref parameter, and the status code is returned separately.
            CommandMap.Add(func_header + "GetDeviceList", new JsonArrayOperationWithResult(common_service.GetDeviceList));
            CommandMap.Add(func_header + "GetRFReaderName", new JsonArrayOperationWithResult(common_service.GetRFReaderName));
            CommandMap.Add(func_header + "GetICReaderName", new JsonArrayOperationWithResult(common_service.GetICReaderName));
            CommandMap.Add(func_header + "GetRibbonInfo", new JsonArrayOperationWithResult(common_service.GetRibbonInfo));
            CommandMap.Add(func_header + "GetRibbonRemain", new JsonArrayOperationWithResult(common_service.GetRibbonRemain));
            CommandMap.Add(func_header + "GetRibbonType", new JsonArrayOperationWithResult(common_service.GetRibbonType));
            CommandMap.Add(func_header + "GetStatus", new JsonArrayOperationWithResult(common_service.GetStatus));
            CommandMap.Add(func_header + "GetX2Status", new JsonArrayOperationWithResult(common_service.GetX2Status));
            CommandMap.Add(func_header + "GetBRStatus", new JsonArrayOperationWithResult(common_service.GetBRStatus));
            CommandMap.Add(func_header + "GetFlipStatus", new JsonArrayOperationWithResult(common_service.GetFlipStatus));
            CommandMap.Add(func_header + "GetLamiStatus", new JsonArrayOperationWithResult(common_service.GetLamiStatus));
            CommandMap.Add(func_header + "GetPID", new JsonArrayOperationWithResult(common_service.GetPID));
            CommandMap.Add(func_header + "GetTemperature", new JsonArrayOperationWithResult(common_service.GetTemperature));
            CommandMap.Add(func_header + "GetVersion", new JsonArrayOperationWithResult(common_service.GetVersion));
            CommandMap.Add(func_header + "IsOpened", new JsonArrayOperationWithResult(common_service.IsOpened));
            CommandMap.Add(func_header + "Move", new JsonArrayOperation(common_service.Move));
            CommandMap.Add(func_header + "MoveSensor", new JsonArrayOperation(common_service.MoveSensor));
            CommandMap.Add(func_header + "RFPowerOff", new JsonArrayOperation(common_service.RFPowerOff));
            // RFPowerOn returns data through func_result while RFPowerOff uses the plain shape.
            // The same split appears for ICPowerOn and ICPowerOff.
            CommandMap.Add(func_header + "RFPowerOn", new JsonArrayOperationWithResult(common_service.RFPowerOn));
            CommandMap.Add(func_header + "ICHContact", new JsonArrayOperation(common_service.ICHContact));
            CommandMap.Add(func_header + "ICHDiscontact", new JsonArrayOperation(common_service.ICHDiscontact));
            CommandMap.Add(func_header + "ICTransmit", new JsonArrayOperationWithResult(common_service.ICTransmit));
            CommandMap.Add(func_header + "LockPrinter", new JsonArrayOperation(common_service.LockPrinter));
            CommandMap.Add(func_header + "UnlockPrinter", new JsonArrayOperation(common_service.UnlockPrinter));
            CommandMap.Add(func_header + "Rotate", new JsonArrayOperation(common_service.Rotate));
            CommandMap.Add(func_header + "Rotate180", new JsonArrayOperation(common_service.Rotate180));
            CommandMap.Add(func_header + "Reboot", new JsonArrayOperation(common_service.Reboot));
            CommandMap.Add(func_header + "SBSEnd", new JsonArrayOperation(common_service.SBSEnd));
            CommandMap.Add(func_header + "SBSStart", new JsonArrayOperation(common_service.SBSStart));
            CommandMap.Add(func_header + "SetPrinterSettings", new JsonArrayOperation(common_service.SetPrinterSettings));
            CommandMap.Add(func_header + "SetPrinterSettings50", new JsonArrayOperation(common_service.SetPrinterSettings50));
            CommandMap.Add(func_header + "ToggleTestMode", new JsonArrayOperation(common_service.ToggleTestMode));
            CommandMap.Add(func_header + "DCLOpenDeviceEx", new JsonArrayOperation(common_service.DCLOpenDeviceEx));
            CommandMap.Add(func_header + "GetConfig", new JsonArrayOperationWithResult(common_service.GetConfig));
            CommandMap.Add(func_header + "SetConfig", new JsonArrayOperation(common_service.SetConfig));
            // The only entry using the result-and-context shape, so UpdateFirmware alone gets both
            // the CommandContext and a func_result to write.
            CommandMap.Add(func_header + "UpdateFirmware", new JsonArrayOperationWithResultAndContext(common_service.UpdateFirmware));
            CommandMap.Add(func_header + "WriteData", new JsonArrayOperation(common_service.WriteData));
            CommandMap.Add(func_header + "RFTransmit", new JsonArrayOperationWithResult(common_service.RFTransmit));
            CommandMap.Add(func_header + "RFControl", new JsonArrayOperation(common_service.RFControl));
            CommandMap.Add(func_header + "GetVRInfo", new JsonArrayOperationWithResult(common_service.GetVRInfo));
            CommandMap.Add(func_header + "CmdRecv", new JsonArrayOperationWithResult(common_service.CmdRecv));
            CommandMap.Add(func_header + "GetUserIssueCount", new JsonArrayOperationWithResult(common_service.GetUserIssueCount));
            CommandMap.Add(func_header + "SetUserIssueCount", new JsonArrayOperation(common_service.SetUserIssueCount));
            CommandMap.Add(func_header + "GetFactIssueCount", new JsonArrayOperationWithResult(common_service.GetFactIssueCount));
            CommandMap.Add(func_header + "SetFactIssueCount", new JsonArrayOperation(common_service.SetFactIssueCount));
            CommandMap.Add(func_header + "GetDevParam", new JsonArrayOperationWithResult(common_service.GetDevParam));
            CommandMap.Add(func_header + "SetDevParam", new JsonArrayOperation(common_service.SetDevParam));
            CommandMap.Add(func_header + "GetDevExParam", new JsonArrayOperationWithResult(common_service.GetDevExParam));
            CommandMap.Add(func_header + "SetDevExParam", new JsonArrayOperation(common_service.SetDevExParam));
            CommandMap.Add(func_header + "GetDevParam2", new JsonArrayOperationWithResult(common_service.GetDevParam2));
            CommandMap.Add(func_header + "SetDevParam2", new JsonArrayOperation(common_service.SetDevParam2));
            CommandMap.Add(func_header + "GetDevParamSec", new JsonArrayOperationWithResult(common_service.GetDevParamSec));
            // The Mag getters return through func_result. The setters and read/write actions below
            // report only a status and console_msg.
            CommandMap.Add(func_header + "MagGetBuffer", new JsonArrayOperationWithResult(common_service.MagGetBuffer));
            CommandMap.Add(func_header + "MagGetBufferAndTrack", new JsonArrayOperationWithResult(common_service.MagGetBufferAndTrack));
            CommandMap.Add(func_header + "MagGetAllBuffer", new JsonArrayOperationWithResult(common_service.MagGetAllBuffer));
            CommandMap.Add(func_header + "MagSetBuffer", new JsonArrayOperation(common_service.MagSetBuffer));
            CommandMap.Add(func_header + "MagSetAllBuffer", new JsonArrayOperation(common_service.MagSetAllBuffer));
            CommandMap.Add(func_header + "MagReadAction", new JsonArrayOperation(common_service.MagReadAction));
            CommandMap.Add(func_header + "MagReadAction2", new JsonArrayOperation(common_service.MagReadAction2));
            CommandMap.Add(func_header + "MagWriteAction", new JsonArrayOperation(common_service.MagWriteAction));
            CommandMap.Add(func_header + "MagWriteAction2", new JsonArrayOperation(common_service.MagWriteAction2));
            CommandMap.Add(func_header + "MagConfig", new JsonArrayOperation(common_service.MagConfig));
            CommandMap.Add(func_header + "InitPrinter", new JsonArrayOperation(common_service.InitPrinter));
            CommandMap.Add(func_header + "PrintInitialized", new JsonArrayOperation(common_service.PrintInitialized));
            CommandMap.Add(func_header + "OpenDevice", new JsonArrayOperation(common_service.OpenDevice));
            CommandMap.Add(func_header + "CloseDevice", new JsonArrayOperation(common_service.CloseDevice));
            CommandMap.Add(func_header + "Print", new JsonArrayOperation(common_service.Print));
            CommandMap.Add(func_header + "GetSerial", new JsonArrayOperationWithResult(common_service.GetSerial));
            CommandMap.Add(func_header + "GetHeadSerial", new JsonArrayOperationWithResult(common_service.GetHeadSerial));
            CommandMap.Add(func_header + "GetHeadInfo", new JsonArrayOperationWithResult(common_service.GetHeadInfo));
            CommandMap.Add(func_header + "ICPowerOn", new JsonArrayOperationWithResult(common_service.ICPowerOn));
            CommandMap.Add(func_header + "ICPowerOff", new JsonArrayOperation(common_service.ICPowerOff));
            CommandMap.Add(func_header + "ICGetATR", new JsonArrayOperationWithResult(common_service.ICGetATR));
            CommandMap.Add(func_header + "GetLamiVersion", new JsonArrayOperationWithResult(common_service.GetLamiVersion));
            CommandMap.Add(func_header + "GetFlipperVersion", new JsonArrayOperationWithResult(common_service.GetFlipperVersion));
            // The Net entries registered here follow the same split. Get commands use the result
            // shape, while connect, close, upgrade, Set, Add, Delete and Change commands use the
            // plain one.
            CommandMap.Add(func_header + "NetConnect", new JsonArrayOperation(common_service.NetConnect));
            CommandMap.Add(func_header + "NetClose", new JsonArrayOperation(common_service.NetClose));
            CommandMap.Add(func_header + "NetGetEthernet", new JsonArrayOperationWithResult(common_service.NetGetEthernet));
            CommandMap.Add(func_header + "NetGetSysConfig", new JsonArrayOperationWithResult(common_service.NetGetSysConfig));
            CommandMap.Add(func_header + "NetGetCloudConfig", new JsonArrayOperationWithResult(common_service.NetGetCloudConfig));
            CommandMap.Add(func_header + "NetSetCloudConfig", new JsonArrayOperation(common_service.NetSetCloudConfig));
            CommandMap.Add(func_header + "NetGetUserList", new JsonArrayOperationWithResult(common_service.NetGetUserList));
            CommandMap.Add(func_header + "NetGetVersion", new JsonArrayOperationWithResult(common_service.NetGetVersion));
            CommandMap.Add(func_header + "NetUpgrade", new JsonArrayOperation(common_service.NetUpgrade));
            CommandMap.Add(func_header + "ToggleRunTest", new JsonArrayOperation(common_service.ToggleRunTest));
            CommandMap.Add(func_header + "ICInit", new JsonArrayOperation(common_service.ICInit));
            CommandMap.Add(func_header + "ICGetReaderCount", new JsonArrayOperationWithResult(common_service.ICGetReaderCount));
            CommandMap.Add(func_header + "GetICReaderInfo", new JsonArrayOperationWithResult(common_service.GetICReaderInfo));
            CommandMap.Add(func_header + "GetSIMReaderInfo", new JsonArrayOperationWithResult(common_service.GetSIMReaderInfo));
            CommandMap.Add(func_header + "ICContact", new JsonArrayOperation(common_service.ICContact));
            CommandMap.Add(func_header + "ICUninit", new JsonArrayOperation(common_service.ICUninit));
            CommandMap.Add(func_header + "NetSetSysConfig", new JsonArrayOperation(common_service.NetSetSysConfig));
            CommandMap.Add(func_header + "NetGetSvcConfig", new JsonArrayOperationWithResult(common_service.NetGetSvcConfig));
            CommandMap.Add(func_header + "NetSetSvcConfig", new JsonArrayOperation(common_service.NetSetSvcConfig));
            CommandMap.Add(func_header + "NetGetOCPConfig", new JsonArrayOperationWithResult(common_service.NetGetOCPConfig));
            CommandMap.Add(func_header + "NetSetOCPConfig", new JsonArrayOperation(common_service.NetSetOCPConfig));
            CommandMap.Add(func_header + "NetGetSotiConfig", new JsonArrayOperationWithResult(common_service.NetGetSotiConfig));
            CommandMap.Add(func_header + "NetSetSotiConfig", new JsonArrayOperation(common_service.NetSetSotiConfig));
            CommandMap.Add(func_header + "NetAddUser", new JsonArrayOperation(common_service.NetAddUser));
            CommandMap.Add(func_header + "NetDeleteUser", new JsonArrayOperation(common_service.NetDeleteUser));
            CommandMap.Add(func_header + "NetChangePassword", new JsonArrayOperation(common_service.NetChangePassword));
        }

        /// <summary>
        /// Runs one command, returns its status code and records text for the client in
        /// payload.console_msg. Because func_args, func_result and console_msg are passed by ref,
        /// they must be fields of CommandPayload, and the called method writes straight into the
        /// payload. ctx is only forwarded to the context shapes and read on failure.
        /// </summary>
        public uint ExecuteCommand(CommandPayload payload, CommandContext ctx)
        {
            // Stays 0 if the stored delegate matches none of the four shapes. In that case nothing
            // is invoked and the method still takes the success path below.
            uint ret = 0;
            // Cleared first so a message left by an earlier command on the same payload cannot
            // leak into this one's prefixed output.
            payload.console_msg = "";
            // The lookup uses the exact, prefixed name, and a miss goes to the not-supported
            // branch at the end.
            if (CommandMap.TryGetValue(payload.func_name, out Delegate cmd_to_execute))
            {
                try
                {
                    // Pattern matching on the delegate's runtime type selects the argument list. A
                    // delegate instance has exactly one of these types, so each entry matches at
                    // most one branch.
                    if (cmd_to_execute is JsonArrayOperation op_1)
                    {
                        ret = op_1(payload.func_args, ref payload.console_msg);
                    }
                    else if (cmd_to_execute is JsonArrayOperationWithResult op_2)
                    {
                        ret = op_2(payload.func_args, ref payload.func_result, ref payload.console_msg);
                    }
                    else if (cmd_to_execute is JsonArrayOperationWithContext op_3)
                    {
                        ret = op_3(payload.func_args, ref payload.console_msg, ctx);
                    }
                    else if (cmd_to_execute is JsonArrayOperationWithResultAndContext op_4)
                    {
                        ret = op_4(payload.func_args, ref payload.func_result, ref payload.console_msg, ctx);
                    }
                }
                catch (Exception ex)
                {
                    // On an exception the message is replaced, not prefixed. For example, name
                    // "P_CardIn" and exception text "timeout" give "P_CardIn : timeout".
                    payload.console_msg = payload.func_name + " : " + ex.Message;
                    // Asks the client's current service, if one is set, to close its device
                    // connection; the null-conditional skips this when none exists. The status is
                    // then SM_FAIL whatever ret held.
                    ctx.ClientCtx.CurrentService?.TryCloseDeviceIfSafe();
                    ret = Return.SM_FAIL;
                    return ret;
                }

                // On the normal path the command name is put in front of whatever the service
                // wrote, separated by a space. An empty message yields the name plus a trailing
                // space.
                payload.console_msg = payload.func_name + " " + payload.console_msg;
                return ret;
            }
            else
            {
                // An unknown name does not raise an exception. The client gets this message and
                // SM_F_NOTSUPPORTYET, and no device close is attempted.
                payload.console_msg = payload.func_name + " is not supported by the agent";
                ret = ErrorCode.SM_F_NOTSUPPORTYET;
                return ret;
            }
        }


        /// <summary>
        /// The four call shapes a registered method may have. Each returns a uint status and takes
        /// the JSON argument array. console_msg and func_result are ref so the service can set them
        /// on the caller's payload, and the context variants also receive the CommandContext.
        /// </summary>
        protected delegate uint JsonArrayOperation(JsonArray func_args, ref string console_msg);
        protected delegate uint JsonArrayOperationWithContext(JsonArray func_args, ref string console_msg, CommandContext ctx);
        protected delegate uint JsonArrayOperationWithResult(JsonArray func_args, ref string func_result, ref string console_msg);
        protected delegate uint JsonArrayOperationWithResultAndContext(JsonArray func_args, ref string func_result, ref string console_msg, CommandContext ctx);
    }
}

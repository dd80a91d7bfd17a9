/*
 * Builds the Agent router's command table. The constructor stores the service, sets the "Agent"
 * prefix, and runs the shared core registration before the Agent-specific one. Each entry maps a
 * prefixed name such as "AgentCardEjectBack" to an AgentWinService method, cast to a delegate kind
 * that tells the dispatcher which arguments to pass. Entries assigned through the indexer replace
 * a same-named entry already in the table, which is why RegisterSpecific has to run second.
 */
namespace TelriRio
{
    /// <summary>
    /// Dispatch and the core entries come from SC2CoreRouter; this class adds the Agent-specific
    /// entries and the service they are bound to.
    /// </summary>
    internal class AgentWinRouter : SC2CoreRouter
    {
        /// <summary>
        /// Kept with its concrete type so that Agent-only methods can be bound; the constructor
        /// also stores the same object as common_service.
        /// </summary>
        readonly AgentWinService agent_service;

        protected override void RegisterSpecific() {
            // Each cast binds the method to the agent_service instance as it is now, so the
            // delegate holds that object for the life of the table.
            CommandMap.Add(func_header + "CardEjectBack", (JsonArrayOperation)agent_service.CardOutBack);
            CommandMap.Add(func_header + "CardEjectFront", (JsonArrayOperation)agent_service.CardOutFront);

            CommandMap.Add(func_header + "PrinterChangePassword", (JsonArrayOperation)agent_service.PrinterChangePassword);
            CommandMap.Add(func_header + "PrinterChangeUserPassword", (JsonArrayOperation)agent_service.PrinterChangeUserPassword);

            CommandMap[func_header + "PrintInitialized"] = (JsonArrayOperation)agent_service.PrintInitializedNonBlocking;//overrides
            CommandMap.Add(func_header + "CleanRoller", (JsonArrayOperation)agent_service.DoCleaning);
            CommandMap.Add(func_header + "DoCalibration", (JsonArrayOperation)agent_service.DoCalibration);
            CommandMap.Add(func_header + "RunMotor", (JsonArrayOperation)agent_service.RunMotor);
            //Lamination related
            CommandMap.Add(func_header + "GetLamiFilmInfo", (JsonArrayOperationWithResult)agent_service.GetLamiFilmInfo);
            // The WithResult cast marks these handlers as filling a result string as well as the
            // console message, and a dispatcher that switches on delegate type, as
            // SmartComm70Router does, relies on it.
            CommandMap.Add(func_header + "GetRetFilmInfo", (JsonArrayOperationWithResult)agent_service.GetRetFilmInfo);

            // Callers keep the GetStatus name while the handler that answers it is GetX2Status.
            CommandMap[func_header + "GetStatus"] = (JsonArrayOperationWithResult)agent_service.GetX2Status;//overrides
            CommandMap.Add(func_header + "GetTotalIssueCount", (JsonArrayOperationWithResult)agent_service.GetFactIssueCount);
            CommandMap.Add(func_header + "SetTotalIssueCount", (JsonArrayOperation)agent_service.SetFactIssueCount);

            CommandMap.Add(func_header + "FlipperGetStatus", (JsonArrayOperationWithResult)agent_service.GetFlipStatus);


            CommandMap.Add(func_header + "RunLamiMotor", (JsonArrayOperation)agent_service.RunLamiMotor);
            CommandMap.Add(func_header + "LamiGetStatus", (JsonArrayOperationWithResult)agent_service.GetLamiStatus);

            CommandMap.Add(func_header + "BRGetStatus", (JsonArrayOperationWithResult)agent_service.GetBRStatus);
            CommandMap[func_header + "MoveSensor"] = (JsonArrayOperation)agent_service.MoveSensorWithDefault;//overrides
            //SBS
            CommandMap.Add(func_header + "SBSPrint", (JsonArrayOperation)agent_service.DCLPrint);

            // Command names do not always match handler names: SendToPrinter calls WriteData, and
            // SBSPrint above calls DCLPrint.
            CommandMap.Add(func_header + "SendToPrinter", (JsonArrayOperation)agent_service.WriteData);

            //DevParam2
            CommandMap[func_header + "GetDevParam2"] = (JsonArrayOperationWithResult)agent_service.GetDevParam2Seq;//overrides
            CommandMap[func_header + "GetDevParamSec"] = (JsonArrayOperationWithResult)agent_service.GetDevParamSecSeq;//overrides

            // The buffer reads and MagSetAllBuffer replace existing entries with the AndTrack or
            // NoTrack variants, while MagRead and MagWrite are new entries bound to the Action2
            // methods.
            CommandMap[func_header + "MagGetBuffer"] = (JsonArrayOperationWithResult)agent_service.MagGetBufferAndTrack;//overrides
            CommandMap[func_header + "MagGetAllBuffer"] = (JsonArrayOperationWithResult)agent_service.MagGetAllBufferNoTrack;//overrides
            CommandMap[func_header + "MagSetAllBuffer"] = (JsonArrayOperation)agent_service.MagSetAllBufferNoTrack;//overrides
            CommandMap.Add(func_header + "MagRead", (JsonArrayOperation)agent_service.MagReadAction2);
            CommandMap.Add(func_header + "MagWrite", (JsonArrayOperation)agent_service.MagWriteAction2);
            CommandMap.Add(func_header + "GetBRVersion", (JsonArrayOperationWithResult)agent_service.GetLamiVersion);
            // Assigned through the indexer like the marked overrides, so it also replaces any
            // RFPolling entry already in the table.
            CommandMap[func_header + "RFPolling"] = (JsonArrayOperation)agent_service.RFControl;
            CommandMap.Add(func_header + "ICPowerOn2", (JsonArrayOperationWithResult)agent_service.ICPowerOn2);

            // From here to NetGetVersion, each Net command is assigned through the indexer and
            // bound to a WithConnection method, except NetConnect.
            CommandMap[func_header + "NetGetSysConfig"] = (JsonArrayOperationWithResult)agent_service.NetGetSysConfigWithConnection;//overrides
            CommandMap[func_header + "NetSetSysConfig"] = (JsonArrayOperation)agent_service.NetSetSysConfigWithConnection;//overrides
            // The only Net entry stored as a context delegate, so its handler also receives the
            // CommandContext.
            CommandMap[func_header + "NetConnect"] = (JsonArrayOperationWithContext)agent_service.NetConnectAndApplyTimeout;
            CommandMap[func_header + "NetGetSvcConfig"] = (JsonArrayOperationWithResult)agent_service.NetGetSvcConfigWithConnection;
            CommandMap[func_header + "NetSetSvcConfig"] = (JsonArrayOperation)agent_service.NetSetSvcConfigWithConnection;
            CommandMap[func_header + "NetGetOCPConfig"] = (JsonArrayOperationWithResult)agent_service.NetGetOCPConfigWithConnection;
            CommandMap[func_header + "NetSetOCPConfig"] = (JsonArrayOperation)agent_service.NetSetOCPConfigWithConnection;
            CommandMap[func_header + "NetGetCertificateConfig"] = (JsonArrayOperationWithResult)agent_service.NetGetCertConfigWithConnection;
            CommandMap[func_header + "NetSetCertificateConfig"] = (JsonArrayOperation)agent_service.NetSetCertConfigWithConnection;
            CommandMap[func_header + "NetGetSotiConfig"] = (JsonArrayOperationWithResult)agent_service.NetGetSotiConfigWithConnection;
            CommandMap[func_header + "NetSetSotiConfig"] = (JsonArrayOperation)agent_service.NetSetSotiConfigWithConnection;
            CommandMap[func_header + "NetGetUserList"] = (JsonArrayOperationWithResult)agent_service.NetGetUserListWithConnection;
            CommandMap[func_header + "NetAddUser"] = (JsonArrayOperation)agent_service.NetAddUserWithConnection;
            CommandMap[func_header + "NetDeleteUser"] = (JsonArrayOperation)agent_service.NetDeleteUserWithConnection;
            CommandMap[func_header + "NetChangePassword"] = (JsonArrayOperation)agent_service.NetChangePasswordWithConnection;
            CommandMap[func_header + "NetGetVersion"] = (JsonArrayOperationWithResult)agent_service.NetGetVersionWithConnection;
            CommandMap[func_header + "OpenDevice"] = (JsonArrayOperation)agent_service.DCLOpenDeviceEx;//overrides
            CommandMap[func_header + "CloseDevice"] = (JsonArrayOperation)agent_service.DCLCloseDevice;//overrides
            // Rotate calls Rotate180, while RotateAuto below calls the method named Rotate, so
            // command and method names cross here.
            CommandMap[func_header + "Rotate"] = (JsonArrayOperation)agent_service.Rotate180;//overrides
            CommandMap.Add(func_header + "RotateAuto", (JsonArrayOperation)agent_service.Rotate);
            CommandMap.Add(func_header + "SaveFileToPC", (JsonArrayOperationWithContext)agent_service.SaveFileToPC);
            CommandMap.Add(func_header + "SetHWUnlockTime", (JsonArrayOperation)agent_service.SetHWUnlockTime);
            CommandMap.Add(func_header + "SWLock", (JsonArrayOperation)agent_service.LockPrinter);
            CommandMap.Add(func_header + "SWUnlock", (JsonArrayOperation)agent_service.UnlockPrinter);
            CommandMap.Add(func_header + "GetModuleList", (JsonArrayOperationWithResult)agent_service.GetModuleList);
            CommandMap.Add(func_header + "CloudLogout", (JsonArrayOperation)agent_service.CloudLogout);
        }

        /// <summary>
        /// Both fields and func_header are set before any registration, because every key is
        /// func_header plus a name and every delegate is bound to agent_service when it is created;
        /// with a null service the casts would fail.
        /// </summary>
        public AgentWinRouter(AgentWinService _agent_service)
        {
            agent_service = _agent_service;
            common_service = _agent_service;
            func_header = "Agent";
            RegisterCore();
            // Must follow RegisterCore so that these indexer assignments replace core entries
            // instead of being overwritten by them.
            RegisterSpecific();
        }
    }
}

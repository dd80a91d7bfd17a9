/*
 * Picks or builds the command router for one connection and stores everything in the
 * ClientContext, so the factories made per call share it. GetOrCreateRouter serves SC2 commands
 * with an agent router or a SmartComm2 router over one SC2 device session. GetOrCreateRouter70
 * serves SC70 commands with a session and router of its own.
 */
namespace TelriRio
{
    /// <summary>
    /// A new factory is made per function call, so it keeps nothing itself: routers, services and
    /// device sessions are cached in the ClientContext of the connection.
    /// </summary>
    public class DefaultRouterFactory : IRouterFactory
    {
        public ICommandRouter GetOrCreateRouter(CommandContext context, string command)
        {
            var client = context.ClientCtx;
            // The prefix test is case-sensitive: "AgentStatus" goes to the agent router, but
            // "agentStatus" goes to the Smart one.
            var kind = command.StartsWith("Agent") ? CommandRouterKind.Agent : CommandRouterKind.Smart;
            // The cached router is reused only while its kind matches the command. Switching kind
            // builds a new service and router, but the same device session is kept.
            if (client.CurrentRouter != null && (client.CurrentRouter is AgentWinRouter) == (kind == CommandRouterKind.Agent))
                return client.CurrentRouter;

            client.CurrentSc2DeviceSession ??= new SC2DeviceSession();
            SC2CoreService service = kind == CommandRouterKind.Agent ? new AgentWinService() : new SmartComm2Service();
            service.BindDeviceSession(client.CurrentSc2DeviceSession);
            client.CurrentService = service;
            client.CurrentRouter = service is AgentWinService agent
                ? new AgentWinRouter(agent)
                : new SmartComm2Router((SmartComm2Service)service);
            return client.CurrentRouter;
        }

        public ICommandRouter GetOrCreateRouter70(CommandContext context)
        {
            var client = context.ClientCtx;
            // Unlike the SC2 router, this one is never replaced once it is built.
            if (client.CurrentRouter70 != null)
                return client.CurrentRouter70;

            client.CurrentSc70DeviceSession ??= new SC70DeviceSession();
            var service = new SmartComm70Service();
            service.BindDeviceSession(client.CurrentSc70DeviceSession);
            client.CurrentService70 = service;
            client.CurrentRouter70 = new SmartComm70Router(service);
            return client.CurrentRouter70;
        }
    }
}

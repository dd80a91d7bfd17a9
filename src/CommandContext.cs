namespace TelriRio
{
    /// <summary>
    /// Built anew for every function call; the per-connection state lives in ClientCtx.
    /// </summary>
    public class CommandContext
    {
        public CommandContext(ClientContext clientCtx, IClientMessenger messenger)
        {
            ClientCtx = clientCtx;
            Messenger = messenger;
        }

        public ClientContext ClientCtx { get; }

        public IClientMessenger Messenger { get; }
    }
}

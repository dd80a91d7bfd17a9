namespace TelriRio
{
    /// <summary>
    /// Defines signature for router operations.
    /// </summary>
    public interface IRouterFactory
    {
        /// <summary>
        /// The name implies routers are reused. The command string takes part in choosing the
        /// router, while GetOrCreateRouter70 picks one from the context alone.
        /// </summary>
        ICommandRouter GetOrCreateRouter(CommandContext context, string command);
        ICommandRouter GetOrCreateRouter70(CommandContext context);
    }
}

namespace TelriRio
{
    /// <summary>
    /// Defines signature for command routing operations.
    /// </summary>
    public interface ICommandRouter
    {
        /// <summary>
        /// Executes the specified command request and produces a response.
        /// </summary>
        uint ExecuteCommand(CommandPayload payload, CommandContext context);
    }
}

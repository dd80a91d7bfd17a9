namespace TelriRio
{
    /// <summary>
    /// Defines signature for command operations.
    /// </summary>
    public interface ICommandExecutor
    {
        /// <summary>
        /// Dispatch70 is the SC70 path; Dispatch handles the other printers. Both return a code
        /// from Return or one of the error classes.
        /// </summary>
        uint Dispatch(CommandPayload payload);
        uint Dispatch70(CommandPayload payload);
    }
}

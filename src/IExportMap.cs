namespace TelriRio
{
    /// <summary>
    /// Defines signature for command names operations.
    /// </summary>
    public interface IExportMap
    {
        /// <summary>
        /// Has no parameters and no result, so any output is produced by the implementation itself.
        /// </summary>
        void ExportCommandMap();
    }
}

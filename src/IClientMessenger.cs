using System.Threading.Tasks;

namespace TelriRio;

/// <summary>
/// Transport-neutral client message callback interface.
/// </summary>
public interface IClientMessenger
{
    /// <summary>
    /// The result reports whether the message was sent, so a false result does not throw.
    /// </summary>
    Task<bool> SendAsync(string message);
}

/*
 * Enumerations for the SDK endpoint and a tool's confirmation level.
 */
namespace TelriRio.Mcp;

public enum McpSdkEndpoint
{
    Smart,
    Agent,
    Smart70,
}

public enum McpToolSafety
{
    NoConfirmation,
    RequiresConfirmation,
    Disabled,
}

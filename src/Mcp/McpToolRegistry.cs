/*
 * Describes the tools an MCP client can call and resolves them by name. Each McpToolDefinition
 * pairs a tool name with an SDK function name, endpoint, safety level, workflow flag and
 * description. McpToolRegistry keys definitions by tool name ignoring case, CreateDefault builds
 * the fixed catalog, and callers resolve a name with GetRequired or TryGet or enumerate the tools
 * that are not Disabled with ListAvailable. Nothing is added or removed after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelriRio.Mcp;

/// <summary>
/// Null strings become empty, so ToolName is never null and can serve as a dictionary key.
/// </summary>
public sealed class McpToolDefinition
{
    /// <summary>
    /// Short form for plain SDK tools: not a workflow and no description.
    /// </summary>
    public McpToolDefinition(string toolName, string sdkFunctionName, McpSdkEndpoint endpoint, McpToolSafety safety)
        : this(toolName, sdkFunctionName, endpoint, safety, false, string.Empty)
    {
    }

    public McpToolDefinition(
        string toolName,
        string sdkFunctionName,
        McpSdkEndpoint endpoint,
        McpToolSafety safety,
        bool isWorkflow,
        string description)
    {
        ToolName = toolName ?? string.Empty;
        SdkFunctionName = sdkFunctionName ?? string.Empty;
        Endpoint = endpoint;
        Safety = safety;
        IsWorkflow = isWorkflow;
        Description = description ?? string.Empty;
    }

    public string ToolName { get; }

    public string SdkFunctionName { get; }

    public McpSdkEndpoint Endpoint { get; }

    public McpToolSafety Safety { get; }

    public bool IsWorkflow { get; }

    public string Description { get; }

    /// <summary>
    /// Every safety level except Disabled counts as available, including RequiresConfirmation.
    /// </summary>
    public bool IsAvailable
    {
        get { return Safety != McpToolSafety.Disabled; }
    }

    public bool RequiresConfirmation
    {
        get { return Safety == McpToolSafety.RequiresConfirmation; }
    }
}

public sealed class McpToolRegistry
{
    /// <summary>
    /// Keys compare ignoring case, so "SMART_GET_STATUS" finds smart_get_status; the stored
    /// definition keeps its own spelling.
    /// </summary>
    private readonly Dictionary<string, McpToolDefinition> tools;

    /// <summary>
    /// A null sequence gives an empty registry; two definitions whose names differ only in case
    /// make ToDictionary throw ArgumentException.
    /// </summary>
    public McpToolRegistry(IEnumerable<McpToolDefinition> definitions)
    {
        tools = (definitions ?? Enumerable.Empty<McpToolDefinition>()).ToDictionary(
            tool => tool.ToolName,
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Plain SDK entries map one tool name to one SDK function, while workflow entries pass
    /// isWorkflow true and an empty function name. Four entries are Disabled: they stay registered,
    /// so GetRequired and TryGet still return them, but ListAvailable leaves them out. The two
    /// disabled firmware tools share the SDK function SmartUpdateFirmware, which is allowed because
    /// only tool names are keys.
    /// </summary>
    public static McpToolRegistry CreateDefault()
    {
        // smart_describe_error_code is listed as a workflow and appears in ListAvailable, though
        // McpToolCallHandler answers it before workflow dispatch. Confirmation is required for
        // entries that clear status, move a card to RF, switch or use RF, print, run the RF repeat
        // test or change configuration. The two agent read tools carry descriptions yet remain
        // plain SDK calls.
        return new McpToolRegistry(new[]
        {
            new McpToolDefinition("smart_get_device_list", "SmartGetDeviceList", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_open_device", "SmartDCLOpenDevice", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_close_device", "SmartDCLCloseDevice", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_get_status", "SmartGetStatus", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_card_in", "SmartCardIn", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_card_eject", "SmartCardEject", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_card_move", "SmartMove", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_card_out", "SmartCardOut2", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_clear_status", "SmartClearStatus", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_get_ribbon_info", "SmartGetRibbonInfo", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_get_ribbon_remain", "SmartGetRibbonRemain", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_get_rf_reader_name", "SmartGetRFReaderName", McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation),
            new McpToolDefinition("smart_card_move_rf", "SmartCardMoveRF", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_rf_power_on", "SmartRFPowerOn", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_rf_power_off", "SmartRFPowerOff", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_rf_transmit", "SmartRFTransmit", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_dcl_print", "SmartDCLPrint", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_do_print", "SmartDoPrint", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition(
                "smart_prepare_printer",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Prepare a SMART printer for use. With open-device args, opens the selected device and checks status; with no device, lists available devices. connectOpt/connect_opt passes the raw SC2CoreService connect_opt value and overrides deviceType, so callers can explicitly try USB, network, USB+network, cloud, or combined SDK options."),
            new McpToolDefinition(
                "smart_read_status",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Read the status of the currently opened SMART printer and decode active status bits with a model-specific DevCode table in the MCP layer. Pass model when the exact model is known; auto infers SMART-81 from two-word status and otherwise uses SMART-51-compatible decoding. The result includes raw status, selected DevCode enum, and active motion/status/error entries."),
            new McpToolDefinition(
                "smart_check_ribbon",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Read ribbon information and remaining ribbon count from the currently opened SMART printer."),
            new McpToolDefinition(
                "smart_print_card",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.RequiresConfirmation,
                true,
                "Print the currently prepared card job. Requires confirmed=true because it physically prints a card and consumes supplies."),
            new McpToolDefinition(
                "smart_draw_image",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Add an image to the current SMART card job. This only prepares card artwork; call smart_print_card with confirmation to physically print. Card coordinate size differs by model: SMART-81 uses width 1040 and height 664; SMART-51/52 and other non-81 models use width 1012 and height 636."),
            new McpToolDefinition(
                "smart_check_printer",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Check the currently opened SMART printer status."),
            new McpToolDefinition(
                "smart_feed_card",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Feed or insert a card into the currently opened SMART printer."),
            new McpToolDefinition(
                "smart_eject_card",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Eject a card from the currently opened SMART printer."),
            new McpToolDefinition(
                "smart_move_card",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Move a card to a requested printer position using the existing SmartMove command. position must be a JSON integer. Values: 0=print position, 1=magnetic encoder, 2=internal IC/contact position, 3=RF position, 4=to rotator/flipper, 5=from rotator/flipper, 6=secondary RF/Omnikey module, 7=secondary IC position."),
            new McpToolDefinition(
                "smart_rf_repeat_test",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.RequiresConfirmation,
                true,
                "Run a confirmed SMART RF repeat-test workflow. Defaults to an RF read/write verification sequence between RFPowerOn and RFPowerOff. Accepts repeatCount/repeat_count and cardCount/card_count (minimum 1, bounded), rfPosition/rf_position 3 or 6, moveCard/move_card, ejectEachCard/eject_each_card, rfTestMode/rf_test_mode default/customTransmit/powerOnly, profile auto/mifare/duali, block, writeData/write_data, and optional transmitData/transmit_data for custom SmartRFTransmit pass-through."),
            new McpToolDefinition(
                "smart_describe_error_code",
                string.Empty,
                McpSdkEndpoint.Smart,
                McpToolSafety.NoConfirmation,
                true,
                "Describe a SMART SDK error_code using local SmartErrorCodes constants. This is local lookup only and does not call the printer."),
            new McpToolDefinition("smart_print", "SmartPrint", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("smart_set_config", "SmartSetConfig", McpSdkEndpoint.Smart, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("agent_get_network_config", "AgentNetGetSysConfig", McpSdkEndpoint.Agent, McpToolSafety.NoConfirmation, false, "Read the Agent network system configuration through the existing WebSocket SDK Agent route."),
            new McpToolDefinition("agent_get_version", "AgentNetGetVersion", McpSdkEndpoint.Agent, McpToolSafety.NoConfirmation, false, "Read the Agent network firmware version through the existing WebSocket SDK Agent route."),
            new McpToolDefinition("agent_set_sys_config", "AgentNetSetSysConfig", McpSdkEndpoint.Agent, McpToolSafety.RequiresConfirmation),
            new McpToolDefinition("agent_set_certificate_config", "AgentNetSetCertificateConfig", McpSdkEndpoint.Agent, McpToolSafety.Disabled),
            new McpToolDefinition("smart_update_firmware_prepare", "SmartUpdateFirmware", McpSdkEndpoint.Smart, McpToolSafety.Disabled),
            new McpToolDefinition("smart_update_firmware_execute", "SmartUpdateFirmware", McpSdkEndpoint.Smart, McpToolSafety.Disabled),
            new McpToolDefinition("smart_raw_cmd_send", "SmartCmdSend", McpSdkEndpoint.Smart, McpToolSafety.Disabled)
        });
    }

    /// <summary>
    /// Throws InvalidOperationException for an unknown name; a null name is looked up as the empty
    /// string, which is not a key in the default catalog. Disabled tools are returned like any
    /// other, with availability left to IsAvailable.
    /// </summary>
    public McpToolDefinition GetRequired(string toolName)
    {
        if (!tools.TryGetValue(toolName ?? string.Empty, out McpToolDefinition? definition))
        {
            throw new InvalidOperationException("MCP tool is not registered: " + toolName);
        }

        return definition;
    }

    /// <summary>
    /// Non-throwing form of GetRequired with the same null and case handling; definition is null
    /// when false is returned.
    /// </summary>
    public bool TryGet(string toolName, out McpToolDefinition? definition)
    {
        return tools.TryGetValue(toolName ?? string.Empty, out definition);
    }

    /// <summary>
    /// Drops Disabled tools and orders the rest by name ignoring case; the query runs again each
    /// time the result is enumerated.
    /// </summary>
    public IEnumerable<McpToolDefinition> ListAvailable()
    {
        return tools.Values
            .Where(tool => tool.IsAvailable)
            .OrderBy(tool => tool.ToolName, StringComparer.OrdinalIgnoreCase);
    }
}

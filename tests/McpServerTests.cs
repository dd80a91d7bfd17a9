/*
 * Runs whole MCP sessions over scripted stdin lines and checks the JSON-RPC output together with
 * what a stub or simulated agent receives. It covers protocol start-up and tool listing, calls
 * answered locally, the confirmation gate, envelope layout, event skipping and frame joining, a
 * shared connection across calls, chunked image upload, and reconnecting after the agent was down.
 * Some tests use a port with no agent listening, so anything they check must be produced without
 * contacting one.
 */
extern alias mcp;

using System.Text.Json.Nodes;
using TelriRio;
using Xunit;
using static McpTestAgent;

public class McpServerTests
{
    [Fact]
    public void Initialize_ThenToolQueries_NotificationGetsNoLine()
    {
        // The notification has no id, so it produces no output line. That leaves four responses,
        // with ids 1 to 4 in order.
        var output = Session(FreePort(), new[]
        {
            "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{}}",
            "{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}",
            "{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}",
            "{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"tools/get\",\"params\":{\"name\":\"smart_prepare_printer\"}}",
            "{\"jsonrpc\":\"2.0\",\"id\":4,\"method\":\"tools/catalog\"}",
        });

        Assert.Equal(new[] { 1, 2, 3, 4 }, output.Select(line => (int)line["id"]));
        Assert.Equal("2025-06-18", (string)output[0]["result"]["protocolVersion"]);
        var listed = output[1]["result"]["tools"].AsArray().Select(tool => (string)tool["name"]).ToList();
        // The listed set has 34 tools and leaves out smart_raw_cmd_send. The catalog must give the
        // same names in the same order as tools/list.
        Assert.Equal(34, listed.Count);
        Assert.DoesNotContain("smart_raw_cmd_send", listed);
        Assert.Equal("smart_prepare_printer", (string)output[2]["result"]["tool"]["name"]);
        Assert.Equal(listed, output[3]["result"]["tools"].AsArray().Select(tool => (string)tool["name"]));
    }

    [Fact]
    public void DescribeErrorCode_IsAnsweredWithoutTheAgent()
    {
        // No agent listens on this free port, so a successful answer shows the error-code lookup
        // is done inside the server.
        var result = Session(FreePort(), new[] { Call(1, "smart_describe_error_code", "{\"errorCode\":\"80000004\"}") })[0]["result"];

        Assert.True((bool)result["structuredContent"]["known"]);
        Assert.Contains(result["structuredContent"]["matches"].AsArray(), match => (string)match["name"] == "SM_F_INVALIDPARAM");
    }

    [Fact]
    public void ConfirmationGate_SendsNothingUntilConfirmed()
    {
        using var agent = new McpTestAgent((call, accumulator) => Ok(string.Empty));

        var result = Session(agent.Port, new[] { Call(1, "smart_print_card", "{\"printSide\":\"front\"}") })[0]["result"];

        // Without "confirmed" in the arguments the call fails with requires_confirmation, and the
        // agent records no envelope at all.
        Assert.True((bool)result["isError"]);
        Assert.True((bool)result["structuredContent"]["requires_confirmation"]);
        Assert.Empty(agent.Received);
    }

    [Fact]
    public void SingleTool_SendsOneEnvelope_SkipsEvents_ReadsSplitFrames()
    {
        using var agent = new McpTestAgent((call, accumulator) => Ok("0000000000000400"));

        var result = Session(agent.Port, new[] { Call(5, "smart_get_status") })[0]["result"];

        // The envelope id is the JSON-RPC id, a single function gives total 1 and index 1, and the
        // function takes an empty argument list.
        Assert.Equal("{\"header\":\"smart\",\"id\":5,\"total\":1,\"index\":1,\"functions\":{\"func0\":{\"SmartGetStatus\":[]}}}", agent.Received.Single().ToJsonString());
        Assert.Equal(new[] { "/SmartPrinterWebSDK" }, agent.Paths);
        // The stub pushes an Event message first and splits each reply into two frames. The text
        // must still equal the data exactly, so the server skipped the event and joined the
        // frames.
        Assert.Equal("0000000000000400", (string)result["content"][0]["text"]);
        Assert.Null(result["isError"]);
    }

    [Fact]
    public void PreparePrinter_RunsTheAgentCommands_AndLaterCallsShareTheConnection()
    {
        var printer = new AgentConnection();
        using var agent = PrinterAgent(printer);

        // The three calls run in one session. They share one WebSocket connection, so the agent
        // sees only one path.
        var output = Session(agent.Port, new[]
        {
            Call(10, "smart_prepare_printer", "{\"device\":\"SMART-81\"}"), Call(20, "smart_card_in"), Call(30, "smart_read_status"),
        });

        Assert.Equal("smart_prepare_printer completed.", (string)output[0]["result"]["structuredContent"]["msg"]);
        // Preparing sends the open command with the device name and three fixed numbers, then a
        // status read. After that come the card-in command and the status read for
        // smart_read_status.
        Assert.Equal(
            new[] { "{\"SmartDCLOpenDevice\":[\"SMART-81\",2,3,1]}", "{\"SmartGetStatus\":[]}", "{\"SmartCardIn\":[]}", "{\"SmartGetStatus\":[]}" },
            agent.Received.Select(envelope => envelope["functions"]["func0"].ToJsonString()));
        Assert.Equal("S81PS_S_DETCARDENTRANCE", (string)output[2]["result"]["structuredContent"]["status_decode"]["active"][0]["name"]);
        Assert.Single(agent.Paths);
        // These calls go straight to the shared simulated printer object after the session, not
        // through the MCP server.
        printer.Run("SmartCardEject");
        printer.Run("SmartCloseDevice");
    }

    /// <summary>The agent side runs each function through the command layer and the simulated printer.</summary>
    private static McpTestAgent PrinterAgent(AgentConnection printer) => new McpTestAgent((call, accumulator) =>
    {
        // The function arguments are handed to the command layer as JSON text, and the reply is
        // copied field by field into the protocol result type.
        var r = printer.Run(call.Name, call.Arguments.ToJsonString());
        return new TelriRio.Protocol.SdkCommandExecutionResult(r.Code, r.Data, r.Msg);
    });

    [Fact]
    public void RfRepeatTest_WithDefaults_MovesTheCardToRfAndCompletes()
    {
        var printer = AgentConnection.Opened();
        using var agent = PrinterAgent(printer);

        var result = Session(agent.Port, new[] { Call(1, "smart_rf_repeat_test", "{\"repeatCount\":2,\"cardCount\":1,\"confirmed\":true}") })[0]["result"];

        Assert.Equal("smart_rf_repeat_test completed.", (string)result["structuredContent"]["msg"]);
        // With only counts given, the workflow must at some point send SmartMove with argument 3.
        Assert.Contains(agent.Received, envelope => envelope["functions"]["func0"].ToJsonString() == "{\"SmartMove\":[3]}");
        printer.Run("SmartCloseDevice");
    }

    [Fact]
    public void DrawImage_Over32KiB_GoesOutAsChunksOfOneRequest()
    {
        // The data URL is 22 characters of prefix plus 70000, so 70022 characters in all. The test
        // expects that to travel as three envelopes.
        string image = "data:image/png;base64," + new string('A', 70000);
        using var agent = new McpTestAgent((call, accumulator) =>
        {
            // Argument index 8 holds this envelope's piece of the image. The agent's own
            // accumulator joins the pieces across the three envelopes of the same connection.
            accumulator.AddReceivedData((string)call.Arguments[8]);
            return Ok(accumulator.IsTransferState(TransferState.END) ? "drawn " + accumulator.GetReceivedDataLength() : "stored");
        });

        var result = Session(agent.Port, new[] { Call(7, "smart_draw_image", "{\"imageData\":\"" + image + "\"}") })[0]["result"];

        // All three chunks share request id 7 and total 3, and their indexes run 1, 2, 3 in order.
        Assert.Equal(new[] { "7 3 1", "7 3 2", "7 3 3" }, agent.Received.Select(envelope => envelope["id"] + " " + envelope["total"] + " " + envelope["index"]));
        // The plain form goes out in the DrawImage2 layout with its default scale and align.
        Assert.All(agent.Received, envelope => Assert.StartsWith("[0,1,100,200,300,400,0,17,", envelope["functions"]["func0"]["SmartDrawImageCompat"].ToJsonString()));
        // Only the last chunk sees the END state and reports the joined length. A match with 70022
        // shows no piece was lost or repeated.
        Assert.Equal("drawn " + image.Length, (string)result["structuredContent"]["functions"][0]["data"]);
    }

    [Fact]
    public void AgentDown_FailsTheCall_AndTheNextCallReconnects()
    {
        int port = FreePort();
        McpTestAgent agent = null;

        // The iterator creates the agent only when the server asks for the second line. The test
        // relies on Serve reading the next line only after it has answered the previous one.
        IEnumerable<string> Lines()
        {
            yield return Call(1, "agent_get_version");
            agent = new McpTestAgent((call, accumulator) => Ok("1.0"), port);
            yield return Call(2, "agent_get_version");
        }

        var output = Session(port, Lines());
        // The agent is created inside the iterator, so it is disposed by hand after the session
        // instead of with a using declaration.
        agent.Dispose();

        Assert.True((bool)output[0]["result"]["isError"]);
        // The error text names the full WebSocket URL it tried to reach, including the port and
        // the /SmartPrinterWebSDK path.
        Assert.Contains("ws://127.0.0.1:" + port + "/SmartPrinterWebSDK failed", (string)output[0]["result"]["content"][0]["text"]);
        Assert.Equal("1.0", (string)output[1]["result"]["content"][0]["text"]);
    }
}

/*
 * Tests tool-level behaviour of the MCP server against a stub agent: exact bytes for the RF repeat
 * test, how smart_read_status turns status words into active names, and case-insensitive tool
 * names.
 */
using System.Text.Json.Nodes;
using TelriRio.Protocol;
using Xunit;
using static McpTestAgent;

public class McpMendTests
{
    [Fact]
    public void RfRepeatTest_DefaultMode_SendsSlotAndCommandBytes()
    {
        using var agent = new McpTestAgent((call, accumulator) => Ok("90 00"));

        var result = Session(agent.Port, new[] { Call(1, "smart_rf_repeat_test", "{\"confirmed\":true,\"moveCard\":false,\"ejectEachCard\":false}") })[0]["result"];

        // Only the envelope for SmartRFTransmit carries that function, so the first non-null
        // lookup picks it out of everything the agent received.
        var transmit = agent.Received.Select(envelope => envelope["functions"]["func0"]["SmartRFTransmit"]).First(arguments => arguments != null);
        Assert.Equal("[null,[255,202,0,0,0]]", transmit.ToJsonString());
        Assert.Null(result["isError"]);
    }

    [Fact]
    public void ReadStatus_DecodesNamesThatShareAValue_OncePerWord()
    {
        // Each space-separated word is decoded on its own. Here one name comes from the first word
        // under field "ms" and one from the second under "ef", with no repeats for names that
        // share a bit value.
        var active = ReadStatus("smart81", Ok("0000000000000001 0000000000000400"));

        Assert.Equal(new[] { "ms S81PS_M_INIT", "ef S81PS_F_RIBSEARCH" }, active.Select(item => item["field"] + " " + item["name"]));
    }

    [Fact]
    public void ReadStatus_CategoryComesFromTheRegisterLetter()
    {
        // The first word is zero and adds nothing. The second word produces exactly one entry, and
        // that entry must carry the category "fail".
        var active = ReadStatus("smart81", Ok("0 0000000002000000"));

        Assert.Equal("S81PS_F_MAGRW fail", active.Select(item => item["name"] + " " + item["category"]).Single());
    }

    [Fact]
    public void ReadStatus_FailedReadIsNotDecoded()
    {
        // On a failed status read the agent leaves the progress seed "1" as the data.
        var active = ReadStatus("auto", new SdkCommandExecutionResult(0x80000003, "1", "failed"));

        // A nonzero result code means nothing is decoded, so the "1" left as data does not show up
        // as an active status.
        Assert.Empty(active);
    }

    [Fact]
    public void WorkflowName_IgnoresCase_LikeTheToolLookup()
    {
        using var agent = new McpTestAgent((call, accumulator) => Ok("50"));

        var result = Session(agent.Port, new[] { Call(1, "SMART_Check_Ribbon") })[0]["result"];

        Assert.Equal("smart_check_ribbon", (string)result["structuredContent"]["workflow"]);
        // The agent answers every call with "50". The upper-case tool name still resolves to the
        // lower-case workflow, which sends two envelopes.
        Assert.Equal(2, agent.Received.Count);
    }

    private static JsonArray ReadStatus(string model, SdkCommandExecutionResult status)
    {
        // The stub gives the same status to every function call, so the decode depends only on
        // that status and on the model argument.
        using var agent = new McpTestAgent((call, accumulator) => status);
        var result = Session(agent.Port, new[] { Call(1, "smart_read_status", "{\"model\":\"" + model + "\"}") })[0]["result"];
        // The helper returns the decoded list of active entries, which may be empty, for the tests
        // to check directly.
        return result["structuredContent"]["status_decode"]["active"].AsArray();
    }
}

/*
 * Tests the SDK protocol pieces directly, without a socket. It checks how an envelope is parsed
 * and run function by function, how the stage from index and total drives the message accumulator,
 * how the accumulator enforces its size limit, and how the printer list types round-trip through
 * JSON. The handler test changes the current culture and restores it before asserting, so the seed
 * format is checked under a comma-decimal culture.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using SC70;
using TelriRio;
using TelriRio.Protocol;
using Xunit;

public class ProtocolTests
{
    [Fact]
    public void Envelope_RunsFunctionsInOrder_SeedsProgress_StopsAtFirstFailure()
    {
        // The functions appear out of order in the JSON. The handler must run them by their
        // numeric suffix, func0 first.
        string json = "{\"header\":\"SMART\",\"id\":7,\"total\":4,\"index\":1,\"functions\":{"
            + "\"func1\":{\"SmartB\":[]},\"func0\":{\"SmartA\":[1]},\"func2\":{\"SmartC\":[]}}}";
        var request = SdkRequestEnvelope.Parse(json);
        var seen = new List<string>();
        // The progress seed is written with a dot whatever the culture.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE a plain number conversion would print a comma, so this culture shows whether
        // the seed is written with a dot.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

        var result = new SdkWebSocketRequestHandler().Handle(request, null, (call, previous) =>
        {
            seen.Add(call.Name + "<" + previous);
            return call.Name == "SmartB"
                ? new SdkCommandExecutionResult(0x80000041, "", "not supported")
                : new SdkCommandExecutionResult(0, "A-out", "ok");
        });

        System.Globalization.CultureInfo.CurrentCulture = culture;
        // The first function gets the seed 0.25, which matches index 1 of total 4, and each later
        // function gets the previous one's data. SmartB fails, so SmartC never runs.
        Assert.Equal(new[] { "SmartA<0.25", "SmartB<A-out" }, seen);
        Assert.Equal(SdkTransferStage.InProgress, result.TransferStage);
        var response = JsonNode.Parse(result.ResponseJson);
        Assert.Equal(7, (int)response["ResponseID"]);
        Assert.Equal("not supported", (string)response["msg"]);
        // Results are keyed by function slot. The failing slot reports its code as hex digits, the
        // top-level msg comes from the failure, and the slot that never ran is absent.
        Assert.True((bool)response["Result"]["func0"]["success"]);
        Assert.Equal("80000041", (string)response["Result"]["func1"]["error_code"]);
        Assert.Null(response["Result"]["func2"]);
    }

    [Fact]
    public void Parse_RejectsMissingFunctionIndex()
    {
        // The only function is func1. With no func0 the slot numbering is rejected when the
        // envelope is parsed.
        string json = "{\"header\":\"SMART\",\"id\":1,\"total\":1,\"index\":1,\"functions\":{\"func1\":{\"SmartA\":[]}}}";
        Assert.Throws<FormatException>(() => SdkRequestEnvelope.Parse(json));
    }

    [Fact]
    public void TransferStages_DriveAccumulator()
    {
        // A single-part message counts as Before, a middle part as InProgress and the last part as
        // End.
        Assert.Equal(SdkTransferStage.Before, SdkTransferStagePolicy.Determine(1, 1));
        Assert.Equal(SdkTransferStage.InProgress, SdkTransferStagePolicy.Determine(3, 2));
        Assert.Equal(SdkTransferStage.End, SdkTransferStagePolicy.Determine(3, 3));

        var acc = new MessageAccumulator();
        acc.AddReceivedData("stale");
        // The first InProgress part, index 1, throws away leftover data and turns on silent mode,
        // so chunks start from empty.
        SdkWebSocketTransferStateApplier.Apply(acc, SdkTransferStage.InProgress, 1);
        Assert.Equal(0, acc.GetReceivedDataLength());
        Assert.True(acc.IsSilentMode);
        acc.AddReceivedData("ab");
        // A later InProgress part keeps what was stored. At End the joined data stays, silent mode
        // is off and the END state is set.
        SdkWebSocketTransferStateApplier.Apply(acc, SdkTransferStage.InProgress, 2);
        acc.AddReceivedData("cd");
        SdkWebSocketTransferStateApplier.Apply(acc, SdkTransferStage.End, 3);
        Assert.Equal("abcd", acc.GetReceivedData());
        Assert.False(acc.IsSilentMode);
        Assert.True(acc.IsTransferState(TransferState.END));
    }

    [Fact]
    public void Accumulator_RejectsPastLimitUntilReset()
    {
        // The accumulator holds at most 10 characters. Eight fit, but adding three more would make
        // 11, so that add is refused and the stored data is left as it was.
        var acc = new MessageAccumulator(10);
        Assert.True(acc.AddReceivedData("12345678"));
        Assert.False(acc.AddReceivedData("abc"));
        Assert.True(acc.IsReceivedDataLimitExceeded);
        Assert.Equal("12345678", acc.GetReceivedData());
        // Resetting clears both the data and the exceeded flag, and after that the same three
        // characters are accepted.
        acc.ResetReceivedData();
        Assert.False(acc.IsReceivedDataLimitExceeded);
        Assert.True(acc.AddReceivedData("abc"));
    }

    [Fact]
    public void Sm7PrinterList_RoundTripsThroughConverters()
    {
        var list = new SM7PRINTERLIST
        {
            n = 1,
            item = new[] { new SM7PRINTERITEM { name = "SMART-70", id = "id1", dev = "usb", desc = "SMART-70 #1", pid = 0x70 } }
        };

        string json = JsonSerializer.Serialize(list);
        // The JSON keeps the field names and their order as declared, and pid is written as the
        // decimal number 112 rather than in hex.
        Assert.Equal("{\"n\":1,\"item\":[{\"name\":\"SMART-70\",\"id\":\"id1\",\"dev\":\"usb\",\"desc\":\"SMART-70 #1\",\"pid\":112}]}", json);
        var back = JsonSerializer.Deserialize<SM7PRINTERLIST>(json);
        Assert.Equal(1, back.n);
        Assert.Equal("SMART-70 #1", back.item[0].desc);
        Assert.Equal(0x70, back.item[0].pid);
    }
}

/*
 * Unit tests pin down two behaviours. JSON round trips for the SmartComm2 config structs check the
 * written shape and that every field survives. FirmwareImagePolicy tests check which test images
 * each device group accepts or rejects. Two helpers build the inputs: Fixed builds zero-padded
 * byte fields, and Image builds 256-byte firmware images with signatures placed at known offsets.
 */
using System.Text;
using System.Text.Json;
using SC2;
using TelriRio;
using Xunit;
using Group = SC2.CSC2.SMART_DEVGROUP;

public class Sc2ConverterTests
{
    /// <summary>
    /// Builds a zero-padded fixed-width ASCII field; text longer than size makes CopyTo throw
    /// rather than truncate.
    /// </summary>
    private static byte[] Fixed(string text, int size)
    {
        var buffer = new byte[size];
        Encoding.ASCII.GetBytes(text).CopyTo(buffer, 0);
        return buffer;
    }

    [Fact]
    public void CloudConfig_RoundTripsThroughItsConverterAttribute()
    {
        var config = new SmartComm2.SMART_CLOUD_CONFIG
        {
            b_on_net_cloud = 1,
            host = Fixed("cloud.example", 32),
            tunnel_port = 11120,
            report_port = 11121,
            report_period = 30,
            printer_id = Fixed("P-7", 32),
            password = Fixed("secret", 32),
        };

        string json = JsonSerializer.Serialize(config);
        // The field is 32 bytes, but the JSON holds only the text, so the trailing zero padding is
        // not written.
        Assert.Contains("\"host\":\"cloud.example\"", json);

        var back = JsonSerializer.Deserialize<SmartComm2.SMART_CLOUD_CONFIG>(json);
        Assert.Equal(1, back.b_on_net_cloud);
        // Assert.Equal compares the arrays element by element, so the padding must come back at
        // full width after reading the string.
        Assert.Equal(config.host, back.host);
        Assert.Equal(11120, back.tunnel_port);
        Assert.Equal(11121, back.report_port);
        Assert.Equal(30, back.report_period);
        Assert.Equal(config.printer_id, back.printer_id);
        Assert.Equal(config.password, back.password);
    }

    [Fact]
    public void OcpConfig_ReadsPositionalArrayAndWritesObject()
    {
        // Reading from a positional array is a different shape from the one written, so the test
        // covers both directions.
        var ocp = JsonSerializer.Deserialize<SmartComm2.SMART_OCP_CONFIG_VER3_ALT>(
            "[true, false, 2, 1, 0, 7001, 60, 1, 515, 30, 0]");
        // The leading JSON true is expected to read back as the integer 1.
        Assert.Equal(1, ocp.b_on_net_ocp);
        Assert.Equal(2, ocp.net_ocp_b_ssl);
        Assert.Equal(7001, ocp.net_ocp_port);
        Assert.Equal(515, ocp.net_lpd_port);

        var back = JsonSerializer.Deserialize<SmartComm2.SMART_OCP_CONFIG_VER3_ALT>(JsonSerializer.Serialize(ocp));
        // Equality of the whole struct shows the object form keeps every field of the array form.
        Assert.Equal(ocp, back);
    }

    private static byte[] Image(byte[] lead, string marker = null)
    {
        var body = new byte[256];
        // The cast keeps the low byte, so for example i = 2 gives 15, giving a fixed non-text
        // filler.
        for (int i = 0; i < body.Length; i++) body[i] = (byte)(i * 7 + 1);
        lead.CopyTo(body, 0);
        // Marker text starts at offset 40, away from the start, so only a search of the body can
        // find it.
        if (marker != null) Encoding.ASCII.GetBytes(marker).CopyTo(body, 40);
        return body;
    }

    [Fact]
    public void Policy_Smart50_NeedsLeadingSignature()
    {
        const Group group = Group.GROUP_SMART50;
        Assert.True(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[] { 0x74, 0x00, 0x00, 0xEA }), group));
        // The same signature shifted by one byte must fail, so the check is tied to offset 0.
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[] { 0x00, 0x74, 0x00, 0x00, 0xEA }), group));
    }

    [Fact]
    public void Policy_Smart52_NeedsSfipSignatureAtStart()
    {
        byte[] sfip = Encoding.ASCII.GetBytes("@IDPSFIP");
        Assert.True(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(sfip), Group.GROUP_SMART52));
        // A lone 0x40 matches only the first signature byte, so a partial prefix must be rejected.
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[] { 0x40 }), Group.GROUP_SMART52));
    }

    [Fact]
    public void Policy_Smart51And81_SearchTheModelText()
    {
        const string m51 = "MDL:SMART-51 Printer(600DPI); COMMAND SET:PCL,SML; ACTIVE COMMAND SET:PCL;";
        const string m81 = "MDL:SMART-81 Printer; COMMAND SET:PCL,SML; ACTIVE COMMAND SET:PCL; CID:VALRARIXSmart81;";
        Assert.True(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[0], m51), Group.GROUP_SMART51));
        Assert.True(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[0], m81), Group.GROUP_SMART81H));
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[0]), Group.GROUP_SMART51));
        // SMART-51 model text is rejected for GROUP_SMART81, so each group looks for its own text.
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[0], m51), Group.GROUP_SMART81));
    }

    [Fact]
    public void Policy_RejectsEmptyImagesAndUnknownGroups()
    {
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(null, Group.GROUP_SMART50));
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(new byte[0], Group.GROUP_SMART50));
        // A valid SMART50 image still fails under GROUP_UNKNOWN, so acceptance depends on the
        // group as well.
        Assert.False(FirmwareImagePolicy.IsValrarixPrinterFirmware(Image(new byte[] { 0x74, 0x00, 0x00, 0xEA }), Group.GROUP_UNKNOWN));
    }
}

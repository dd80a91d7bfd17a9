/*
 * Loads the shipped SMART_Agent.ini and checks for a positive websocket_port, then saves a changed
 * port to a temp file and reads it back through a fresh IniFile; loading a missing path throws
 * FileNotFoundException.
 */
using TelriRio;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void ShippedSettings_GiveThePort_AndSavedChangesReadBack()
    {
        var ini = new IniFile();
        ini.Load("SMART_Agent.ini");
        Assert.True(int.Parse(ini["settings"]["websocket_port"].ToString()) > 0);

        string path = Path.Combine(Path.GetTempPath(), "telririo-test.ini");
        ini["settings"]["websocket_port"] = "9123";
        ini.Save(path, FileMode.Create);

        var again = new IniFile();
        again.Load(path);
        Assert.Equal("9123", again["settings"]["websocket_port"]);
        Assert.Throws<FileNotFoundException>(() => again.Load(path + ".missing"));
    }
}

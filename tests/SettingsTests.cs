/*
 * Runs the same ini checks on the client and the server builds of iniconfig, which are told apart
 * by extern aliases and called through dynamic because they are distinct types.
 */
extern alias client;
extern alias server;

using CitizenFX.Core;
using Xunit;

public class SettingsTests
{
    static dynamic Reader(bool onClient, string file) => onClient ? new client::Config.Reader.iniconfig("TelleRen-CarLockPick", file) : new server::Config.Reader.iniconfig("TelleRen-CarLockPick", file);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ReadsSectionsCommentsRepeatedKeysAndTypedValues(bool onClient)
    {
        // Section and key names match without regard to case, and a repeated key's second value is
        // reached as number-2. A line starting with ; holds no key. A value that does not parse as
        // the asked type, a missing key or a missing file gives the default.
        Host.Load(Resource.Copy("TelleRen-CarLockPick", "; Hidden = 1\n[Settings]\nNumber = 2\nNumber = 3\nFlag = true\nWord = x\n\n[other]\nnumber = 4\n"));
        dynamic settings = Reader(onClient, "settings.ini");

        Assert.Equal("2", settings.GetStringValue("settings", "NUMBER", ""));
        Assert.Equal("3", settings.GetStringValue("settings", "number-2", ""));
        Assert.Equal(4, settings.GetIntValue("other", "number", 0));
        Assert.Equal("none", settings.GetStringValue("", "; hidden", "none"));
        Assert.Equal(2.0, settings.GetDoubleValue("settings", "number", 0.0));
        Assert.Equal(2f, settings.GetFloatValue("settings", "number", 0f));
        Assert.True(settings.GetBoolValue("settings", "flag", false));
        Assert.Equal(7, settings.GetIntValue("settings", "word", 7));
        Assert.Equal(7.0, settings.GetDoubleValue("settings", "word", 7.0));
        Assert.Equal(7f, settings.GetFloatValue("settings", "word", 7f));
        Assert.True(settings.GetBoolValue("settings", "word", true));
        Assert.Equal(9, settings.GetIntValue("settings", "missing", 9));
        Assert.Equal("none", Reader(onClient, "missing.ini").GetStringValue("settings", "number", "none"));
    }
}

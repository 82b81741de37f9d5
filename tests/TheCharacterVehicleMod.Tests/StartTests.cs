/*
 * Checks a first start: the log opens with the version line and a rule of dashes, default Settings
 * are written, and AutoEnableMod decides whether Activate Mod starts checked.
 */
using System.IO;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartLogsTheVersionAndWritesDefaultSettings()
    {
        Start();

        string[] log = File.ReadAllLines(LogPath);
        Assert.Equal("You are running version 1.2.", log[0]);
        Assert.Matches("^-+$", log[1]);
        Assert.Contains(Settings(), Ini.Replace("\r", ""));
        Assert.Contains("[ ] Activate Mod", Run("key I"));
    }

    [Fact]
    public void AutoEnableModStartsTheModActive()
    {
        Start(Settings("True"));

        Assert.Contains("[x] Activate Mod", Run("key I"));
    }
}

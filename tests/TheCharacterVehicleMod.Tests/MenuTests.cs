/*
 * Checks the mod's menu and hotkey handling by sending typed commands to the host and reading what
 * they print. The tests cover the activate key, the menu key and gamepad combo, the states in
 * which the menu closes or will not open, and how unreadable settings are reported and logged.
 * Opening the menu goes through GameTest's Run, and selecting goes through Select, which reads the
 * listing printed last.
 */
using System.IO;
using System.Linq;
using Xunit;

public class MenuTests : GameTest
{
    const string Enabled = "~y~The Character Vehicle Mod~w~ is enabled!";
    const string Disabled = "~y~The Character Vehicle Mod~w~ is disabled!";

    [Fact]
    public void ActivateHotkeyTogglesTheModWithoutSavingIt()
    {
        Start();

        Assert.Contains(Enabled, Run("key K"));
        Assert.Contains(Disabled, Run("key K"));
        // The default settings written at start still hold AutoEnableMod=False after two toggles.
        // The hotkey changes only the running state, while the menu checkbox saves it.
        Assert.Contains("AutoEnableMod=False", Ini);
    }

    /// <summary>
    /// Each story character's model gives its own colour code before the title and its own banner
    /// texture name.
    /// </summary>
    [Theory]
    [InlineData("player_zero", "~b~", "michael")]
    [InlineData("player_one", "~g~", "franklin")]
    [InlineData("player_two", "~o~", "trevor")]
    public void MenuKeyOpensTheMenuInTheCharactersColoursAndCancelClosesIt(string model, string colour, string name)
    {
        Start();
        Run("as " + model);

        string menu = Run("key I");
        Assert.Contains("Menu: " + colour + "THE CHARACTER VEHICLE MOD [banner shopui_title_graphics_" + name + "]", menu);
        Assert.Contains("Spawn Saved Vehicle", menu);
        Assert.Contains("Menu closed.", Run("press FrontendCancel"));
    }

    [Fact]
    public void GamepadComboOpensTheMenu()
    {
        Start();

        // With GamePad input, ScriptPadRight pressed alone opens nothing. Both controls named in
        // OpenMenuController1 and OpenMenuController2 must be pressed in one command.
        Assert.DoesNotContain("Menu:", Run("input GamePad", "press ScriptPadRight"));
        Assert.Contains("Menu:", Run("press ScriptPadRight ScriptLB"));
    }

    [Fact]
    public void InsideLosSantosCustomsTheMenuKeyIsIgnoredAndAnOpenMenuCloses()
    {
        Start();
        Run("key I");

        // Changing the interior closes the menu that is already open, and the menu key pressed in
        // the same run does not open it again.
        Assert.Contains("Menu closed.", Run("set interior 39938", "key I"));
        Assert.DoesNotContain("Menu:", Run("key I"));
    }

    [Fact]
    public void CharacterSwitchClosesMenusAndIgnoresTheMenuKey()
    {
        Start();
        Run("key I");

        Assert.Contains("Menu closed.", Run("set switching true"));
        Assert.DoesNotContain("Menu:", Run("key I"));
    }

    [Fact]
    public void UnreadableMenuKeyIsReported()
    {
        Start(Settings(openMenuKey: "NotAKey"));

        // The bad key name is reported when a key is pressed, not when the mod starts.
        Assert.Contains("A keycode could not be read properly. Check TheCharacterVehicleMod.ini", Run("key I"));
    }

    [Fact]
    public void ActivateModBoxFlipsTheModAndSavesTheSetting()
    {
        Start();
        Run("key I");

        // A freshly opened main menu has its first item selected, the Activate Mod checkbox, so
        // accepting it at once toggles the mod on.
        string output = Run("press FrontendAccept");
        Assert.Contains(Enabled, output);
        Assert.Contains("Settings saved.", output);
        Assert.Contains("AutoEnableMod=True", Ini);

        // The second Start reads the ini saved above, so the box starts checked.
        Start();
        Assert.Contains("[x] Activate Mod", Run("key I"));
    }

    [Fact]
    public void UnreadableSettingIsLoggedAndTheDefaultsKept()
    {
        string output = Start(Settings("maybe", "J"));

        Assert.Contains("Please delete or fix TheCharacterVehicleMod.ini file.", output);
        Assert.Contains("Menu:", Run("key I"));
        // The log's first three lines come before the error entry. entry[0] is the timestamped
        // message, entries 1 to 5 are labelled details, and entry[6] is a rule of dashes exactly
        // as long as entry[0].
        string[] entry = File.ReadAllLines(LogPath).Skip(3).ToArray();
        Assert.Matches(@"^\d{6}-\d\d:\d\d:\d\d [AP]M String was not recognized as a valid Boolean\.$", entry[0]);
        Assert.StartsWith("[Script]: TheCharacterVehicleMod", entry[1]);
        Assert.Equal("[Mod version]: 1.2.0.0", entry[2]);
        Assert.StartsWith("[Game version]: ", entry[3]);
        Assert.StartsWith("[Date]: ", entry[4]);
        Assert.StartsWith("[Error]: System.FormatException", entry[5]);
        Assert.Equal(new string('-', entry[0].Length), entry[6]);
    }
}

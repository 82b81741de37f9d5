using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GTA;
using GTA.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the mod as Game.exe does, in the game's layout: the test assembly's folder is scripts/ and
/// the working directory the folder above it. Each test begins with no ini and no log.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly string Scripts = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    protected static readonly string IniPath = Path.Combine(Scripts, "TheCharacterVehicleMod.ini");
    protected static readonly string LogPath = Path.Combine(Scripts, "ModLog.txt");
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    string menuShown = "";

    protected GameTest()
    {
        Environment.CurrentDirectory = Path.GetDirectoryName(Scripts);
        File.Delete(IniPath);
        File.Delete(LogPath);
        Console.SetOut(output);
    }

    /// <summary>Starts the game with the mod; an ini given here is written first.</summary>
    protected string Start(string ini = null)
    {
        if (ini != null) File.WriteAllText(IniPath, ini);
        int at = output.GetStringBuilder().Length;
        Host.Start(new[] { typeof(TheCharacterVehicleMod).Assembly });
        return output.ToString().Substring(at);
    }

    /// <summary>Runs typed commands, each followed by a frame, and returns what they printed.</summary>
    protected string Run(params string[] commands)
    {
        int at = output.GetStringBuilder().Length;
        foreach (string command in commands) Host.Run(command);
        string printed = output.ToString().Substring(at);
        if (printed.Contains("Menu:")) menuShown = printed;
        return printed;
    }

    /// <summary>Moves the selection of the menu printed last to item and accepts it.</summary>
    protected string Select(string item)
    {
        string[] lines = menuShown.Replace("\r", "").Split('\n');
        var items = lines.Skip(Array.FindLastIndex(lines, l => l.StartsWith("Menu:")) + 1)
            .TakeWhile(l => l.StartsWith(" > ") || l.StartsWith("   ") && !l.StartsWith("   Description:")).ToList();
        int at = items.FindIndex(l => l.StartsWith(" > "));
        int target = items.FindIndex(l => Regex.Replace(l.Substring(3), @"^\[.\] | \(disabled\)| >>", "") == item);
        Assert.True(target >= 0, item + " is not in the menu: " + menuShown);
        return Run(Enumerable.Repeat("press FrontendDown", (target - at + items.Count) % items.Count)
            .Concat(new[] { "press FrontendAccept" }).ToArray());
    }

    /// <summary>Opens the main menu, selects item and closes the menu again.</summary>
    protected string SelectInMainMenu(string item)
    {
        Run("key I");
        string output = Select(item);
        Run("press FrontendCancel");
        return output;
    }

    /// <summary>Saves a new sultan with this plate, tuned by these commands, as the character's car.</summary>
    protected string SaveCar(string plate, params string[] tuning)
    {
        Run("spawn sultan " + plate, "enter");
        Run(tuning);
        return SelectInMainMenu("Save Current Vehicle");
    }

    protected static Vehicle Car(string plate) => World.GetAllVehicles().Single(v => v.NumberPlate == plate);

    protected static bool IsMissionEntity(Vehicle v) => Function.Call<bool>(Hash.IS_ENTITY_A_MISSION_ENTITY, v);

    protected static string Ini => File.ReadAllText(IniPath);

    protected static string IniValue(string section, string key) =>
        Regex.Match(Ini.Replace("\r", ""), @"^\[" + section + @"\][^\[]*?^" + key + "=(.*)$", RegexOptions.Multiline).Groups[1].Value;

    protected const string DefaultSettings = "[Settings]\nAutoEnableMod={0}\nModActiveKey=K\nOpenMenuKey={1}\nOpenMenuController1=ScriptPadRight\nOpenMenuController2=ScriptLB\n";

    protected static string Settings(string autoEnable = "False", string openMenuKey = "I") =>
        string.Format(DefaultSettings, autoEnable, openMenuKey);

    public void Dispose() => Console.SetOut(console);
}

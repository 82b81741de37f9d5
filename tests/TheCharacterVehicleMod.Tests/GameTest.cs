using System;
using System.IO;
using GTA;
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
        return output.ToString().Substring(at);
    }

    protected static string Ini => File.ReadAllText(IniPath);

    protected const string DefaultSettings = "[Settings]\nAutoEnableMod={0}\nModActiveKey=K\nOpenMenuKey={1}\nOpenMenuController1=ScriptPadRight\nOpenMenuController2=ScriptLB\n";

    protected static string Settings(string autoEnable = "False", string openMenuKey = "I") =>
        string.Format(DefaultSettings, autoEnable, openMenuKey);

    public void Dispose() => Console.SetOut(console);
}

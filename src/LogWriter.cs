/*
 * Appends entries to a fixed log file under the scripts folder, creating it when absent. With
 * addLineToLog set, an entry gets a timestamped first line, then labelled lines for the assembly
 * name, the assembly version, a game text entry, the current time and, when given, the exception.
 * Without it, only the message and the exception are written. Each entry ends with a dash line as
 * long as the timestamped message.
 */
using GTA;
using GTA.Native;
using System;
using System.IO;
using System.Reflection;

public class LogWriter
{
    /// <summary>
    /// Returns true once the entry is written and false after any exception, which is shown in two
    /// notifications instead of being thrown.
    /// </summary>
    public static bool WriteToLog(string issue, bool addLineToLog, Script script, Exception e)
    {
        bool value;

        try
        {
            if (File.Exists(".\\scripts\\ModLog.txt") == false) File.Create(".\\scripts\\ModLog.txt").Dispose();
            using (StreamWriter stream = File.AppendText(".\\scripts\\ModLog.txt"))
            {
                // Line breaks are replaced with spaces so each value stays on its labelled line.
                string scriptName = Assembly.GetExecutingAssembly().GetName().ToString().Replace(Environment.NewLine, " ");
                string scriptVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(Environment.NewLine, " ");
                string gameVersion = Game.GetGXTEntry("FEM_CLR");
                string date = DateTime.Now.ToString();
                string errorMessage = e != null ? e.ToString().Replace(Environment.NewLine, " ") : "";

                string finalIssue = AddTimeStamp(issue);

                if (addLineToLog)
                {
                    if (e != null)
                    {
                        stream.WriteLine(finalIssue + Environment.NewLine +
                            "[Script]: " + scriptName + Environment.NewLine +
                            "[Mod version]: " + scriptVersion + Environment.NewLine +
                            "[Game version]: " + gameVersion + Environment.NewLine +
                            "[Date]: " + date + Environment.NewLine +
                            "[Error]: " + errorMessage + Environment.NewLine +
                            GetDashes(finalIssue.Length) + Environment.NewLine);
                    }
                    else if (e == null)
                    {
                        stream.WriteLine(finalIssue + Environment.NewLine +
                            "[Script]: " + scriptName + Environment.NewLine +
                            "[Mod version]: " + scriptVersion + Environment.NewLine +
                            "[Game version]: " + gameVersion + Environment.NewLine +
                            "[Date]: " + date + Environment.NewLine +
                            GetDashes(finalIssue.Length) + Environment.NewLine);
                    }

                    value = true;
                }
                else
                {
                    if (e != null)
                    {
                        // The dash line is sized from the timestamped text even though the message
                        // here is written without the timestamp, so it runs past the message by
                        // the timestamp's width.
                        stream.WriteLine(issue + Environment.NewLine +
                            "[Error]: " + errorMessage + Environment.NewLine +
                            GetDashes(finalIssue.Length) + Environment.NewLine);
                    }
                    else if (e == null)
                    {
                        stream.WriteLine(issue + Environment.NewLine +
                            GetDashes(finalIssue.Length) + Environment.NewLine);
                    }

                    value = true;
                }
            }
        }
        catch (Exception ex)
        {
            UI.Notify("Could not open ModLog");
            UI.Notify(ex.Message);
            value = false;
        }

        return value;
    }

    static string AddTimeStamp(string log)
    {
        // The pattern gives month, day, two-digit year, a dash, a 12-hour time and the AM or PM
        // designator, then a space before the message.
        return DateTime.Now.ToString("MMddyy-hh:mm:ss tt ") + log;
    }

    /// <summary>
    /// Builds a string of length dashes; zero or a negative length gives an empty string.
    /// </summary>
    static string GetDashes(int length)
    {
        string dashes = "";

        for(int i = 0; i < length; i++)
        {
            dashes += "-";
        }

        return dashes;
    }
}

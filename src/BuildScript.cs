/*
 * Reads the process command line when a build runs and stores a change list number in VersionInfo,
 * using -2 when the value after the flag is not an integer and -3 when the flag is the last
 * argument, with each failure message kept in VersionInfo.BuildError.
 */
using System;
using Discord;

public class BuildScript
{
    public static void OnBuildGame()
    {
        if (VersionInfo.Instance == null)
            return;

        //Read the command line for the build version
        string[] argv = Environment.GetCommandLineArgs();
        for (int i = 0; i < argv.Length; ++i)
        {
            string arg = argv[i];
            // Contains matches the flag as a substring, and every match is handled, so a later
            // occurrence overwrites the number set by an earlier one.
            if (arg.Contains("-changeList"))
            {
                if(i + 1 < argv.Length)
                {
                    int changelist;
                    if(int.TryParse(argv[i+1], out changelist))
                    {
                        VersionInfo.ChangeListNumber = changelist;
                    }
                    else
                    {
                        LogError("Unable to parse change list number. Tried to parse '" + argv[i + 1] + "'.");
                        VersionInfo.ChangeListNumber = -2;
                    }
                }
                else
                {
                    LogError("Please enter a change list number");
                    VersionInfo.ChangeListNumber = -3;
                }
            }
        }
    }

    private static void LogError(string error)
    {
        VersionInfo.BuildError = error;
    }
}

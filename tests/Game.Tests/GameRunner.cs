using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Starts the game's Program.Main (Game.dll) as a user does, with the pad lines given on standard
/// input, in a fresh working folder (so saves start empty), and returns the screen text it
/// printed. The game keeps static state, so each run gets a process of its own.
/// </summary>
public static class GameRunner
{
    public const string ToMainMenu = "wait 9\nA\nwait 3\n";

    public static string Run(string padLines)
    {
        return Run(padLines, false, null);
    }

    /// <summary>
    /// fullVersion starts the game through the test host that turns trial mode off; save is a file
    /// under Data/ put in place as the profile's Profile.sav first.
    /// </summary>
    public static string Run(string padLines, bool fullVersion, string save)
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        if (save != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Storage", "Miasma"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", save), Path.Combine(folder, "Storage", "Miasma", "Profile.sav"));
        }
        string program = fullVersion ? "FullVersionHost.dll" : "Game.dll";
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, program) + "\"");
        start.WorkingDirectory = folder;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        using (Process game = Process.Start(start))
        {
            game.ErrorDataReceived += (s, e) => { };
            game.BeginErrorReadLine();
            game.StandardInput.Write(padLines);
            game.StandardInput.Close();
            string screen = game.StandardOutput.ReadToEnd();
            Assert.True(game.WaitForExit(120000), "the game did not end");
            Directory.Delete(folder, true);
            return screen;
        }
    }
}

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }

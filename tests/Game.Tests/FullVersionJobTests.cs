/*
 * Runs the full-version host with a level 2 save copied in and checks Continue Story, survival
 * mode and its highscore table. The long survival test parses the debriefing's numbers with a
 * regular expression. It checks the score arithmetic against them, then follows the run to the
 * table, the autosave and the title.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Jobs of the full version with a save from level 2 in place.</summary>
[Collection("Game")]
public class FullVersionJobTests
{
    /// <summary>
    /// File under the test output's Data folder that GameRunner copies in as the profile save.
    /// </summary>
    const string Save = "Level2Profile.sav";

    [Fact]
    public void ContinueStoryOpensHeadquartersWithItsMenu()
    {
        // With a save loaded the menu opens on Continue Story.
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "A\nwait 20\n", true, Save);
        int menu = screen.IndexOf("New Story\nContinue Story");
        int hq = screen.IndexOf("Continue Story\nManage Characters\nManage Inventory\nSave Game\nReturn to Main Menu");
        Assert.True(menu >= 0, screen);
        Assert.True(hq > menu, screen);
        // Reaching headquarters by Continue Story must not trigger an autosave.
        Assert.DoesNotContain("Autosaving", screen);
    }

    [Fact]
    public void SurvivalNewGameStartsTheArenaWithItsIntro()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nA\nwait 2\nA\nwait 25\n", true, Save);
        Assert.Contains("New Game\nView Highscores", screen);
        Assert.Contains("This is the arena. They will keep coming, wave\nafter wave.", screen);
    }

    [Fact]
    public void ViewHighscoresShowsTheTableAndBClosesIt()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nA\nwait 2\nDPadDown\nwait 1\nA\nwait 4\nB\nwait 2\n", true, Save);
        int table = screen.IndexOf("Position\nGamertag\nScore\nDate\n1.\n-");
        Assert.True(table >= 0, screen);
        Assert.True(screen.IndexOf("New Game\nView Highscores", table) > table, screen);
    }

    [Fact]
    public void SurvivalEndScoresTheRunThenStoresItAndAutosaves()
    {
        // Past the arena's intro, Gameplay/CompleteLevel from the debug menu ends the run (with a
        // random wave count); A shares the score, A closes the debriefing, A the table; after the
        // autosave the title waits.
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nA\nwait 2\nA\nwait 25\n" +
            "A\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\n" +
            "Back\nwait 2\nDPadUp\nwait 1\nDPadUp\nwait 1\nA\nwait 2\n" +
            "DPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nwait 1\nA\nwait 1\nBack\nwait 4\n" +
            "A\nwait 4\nA\nwait 4\nA\nwait 20\n", true, Save);
        Assert.Contains("Do you want to share your highscore online?", screen);
        // Groups: 1 waves, 2 wave points, 3 enemies, 4 enemy points, 5 time penalty, 6 score; the
        // point values may contain thousands separators.
        Match result = Regex.Match(screen, "Waves defeated:\n([0-9]+) \\(\\+([0-9,]+)\\)\nEnemies defeated:\n([0-9]+) \\(\\+([0-9,]+)\\)\n" +
            "Time taken:\n[0-9]+s \\(-([0-9,]+)\\)\nScore:\n([0-9,]+)");
        Assert.True(result.Success, screen);
        // Parses a captured group after stripping commas, so 12,500 becomes 12500.
        Func<int, int> number = group => int.Parse(result.Groups[group].Value.Replace(",", ""));
        Assert.Equal(number(1) * 5000, number(2));
        Assert.Equal(number(3) * 100, number(4));
        // Score is the two bonuses less the time penalty, floored at zero; for example 3 waves
        // (15,000) and 20 enemies (2,000) less 1,200 gives 15,800.
        Assert.Equal(Math.Max(0, number(2) + number(4) - number(5)), number(6));
        // The first row must show Environment.UserName and the score text exactly as the
        // debriefing printed it; searching from the result keeps earlier tables from matching.
        int table = screen.IndexOf("Position\nGamertag\nScore\nDate\n1.\n" + Environment.UserName + "\n" + result.Groups[6].Value, result.Index);
        Assert.True(table > result.Index, screen);
        int save = screen.IndexOf("Autosaving, please wait...", table);
        Assert.True(save > table, screen);
        Assert.True(screen.IndexOf("Press Start", save) > save, screen);
    }
}

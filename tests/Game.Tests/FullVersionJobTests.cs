using Xunit;

/// <summary>Jobs of the full version with a save from level 2 in place.</summary>
[Collection("Game")]
public class FullVersionJobTests
{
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
}

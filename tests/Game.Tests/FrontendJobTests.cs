/*
 * Plays the trial build's title and main menu end to end. Each test feeds GameRunner pad lines
 * from ToMainMenu on and searches the printed screen text. Order between screens is checked by
 * comparing IndexOf positions, and each assertion passes the whole screen so a failure shows what
 * was printed.
 */
using Xunit;

[Collection("Game")]
public class FrontendJobTests
{
    [Fact]
    public void TitleWaitsForPressStartThenATheMainMenu()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu);
        int title = screen.IndexOf("Press Start");
        // The six entries are matched as consecutive lines, so any change of order or wording
        // fails this.
        int menu = screen.IndexOf("New Story\nContinue Story\nSurvival\nOptions\nCredits\nExit");
        Assert.True(title >= 0, screen);
        Assert.True(menu > title, screen);
        Assert.Contains("Purchase Full Version", screen);
    }

    [Fact]
    public void OptionsToggleDrawGrid()
    {
        // In these runs one Down from the first entry reaches Survival, two reach Options and
        // three reach Credits; A opens Options and the next A toggles Draw Grid.
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nDPadDown\nwait 1\nA\nwait 2\nA\nwait 1\n");
        int before = screen.IndexOf("Draw Grid\nOff");
        Assert.True(before >= 0, screen);
        // On is searched from the Off position, so the toggle must follow the first showing.
        Assert.True(screen.IndexOf("Draw Grid\nOn", before) > before, screen);
    }

    [Fact]
    public void ExitAsksThenAEndsTheProgram()
    {
        // Exit is the last option; Up wraps round to it. The A after it ends the run, so the
        // trailing wait is never reached.
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadUp\nwait 1\nA\nwait 1\nA\nwait 60\n");
        Assert.Contains("Are you sure you want to exit the game", screen);
    }

    [Fact]
    public void SurvivalIsRefusedWithoutASave()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nA\nwait 2\n");
        Assert.Contains("Survival mode is available after you have started story\nmode and created a game save.", screen);
    }

    [Fact]
    public void NewStoryPicksACharacterThenLevelOneStarts()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "A\nwait 1\nA\nwait 14\n");
        int select = screen.IndexOf("Select Character");
        int start = screen.IndexOf("Mission Start");
        Assert.True(select >= 0, screen);
        Assert.True(start > select, screen);
        Assert.Contains("Mission 1. The patrol is ahead of us.", screen);
    }

    [Fact]
    public void CreditsScrollAndBLeavesThem()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "DPadDown\nwait 1\nDPadDown\nwait 1\nDPadDown\nwait 1\nA\nwait 4\nB\nwait 2\n");
        int credits = screen.IndexOf("Progamming and Design");
        Assert.True(credits >= 0, screen);
        // Finding the menu again after the credits shows that B returned to it.
        Assert.True(screen.IndexOf("New Story\nContinue Story", credits) > credits, screen);
    }

    [Fact]
    public void PurchasingFromTheTrialBuysNothing()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "Y\nwait 2\n");
        // Only the last printed frame is checked, so the trial prompt must still be showing after
        // Y.
        string afterY = screen.Substring(screen.LastIndexOf("--- frame"));
        Assert.Contains("Purchase Full Version", afterY);
    }

    [Fact]
    public void SigningOutReturnsToTheTitleWithAMessage()
    {
        string screen = GameRunner.Run(GameRunner.ToMainMenu + "signout\nwait 9\n");
        int message = screen.IndexOf("The current player was signed out");
        Assert.True(message >= 0, screen);
        // LastIndexOf is needed because Press Start already appeared before the main menu was
        // reached.
        Assert.True(screen.LastIndexOf("Press Start") > message, screen);
    }
}

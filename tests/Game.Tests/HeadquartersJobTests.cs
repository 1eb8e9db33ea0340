using Xunit;

/// <summary>
/// Headquarters in the full version, reached by Continue Story with a level 2 save (1000 ED, 500
/// EXP, one healing potion); its menu opens on Manage Characters.
/// </summary>
[Collection("Game")]
public class HeadquartersJobTests
{
    const string ToHeadquarters = GameRunner.ToMainMenu + "A\nwait 20\n";

    static string Run(string lines)
    {
        return GameRunner.Run(ToHeadquarters + lines, true, "Level2Profile.sav");
    }

    [Fact]
    public void UpgradingACharacterSpendsExp()
    {
        string screen = Run("A\nwait 3\nA\nwait 2\nA\nwait 3\n");
        Assert.Contains("Current EXP: 500", screen);
        Assert.True(screen.IndexOf("Current EXP: 300") > screen.IndexOf("Current EXP: 500"), screen);
    }

    [Fact]
    public void BuyingAnItemSpendsEdAndAddsIt()
    {
        string screen = Run("DPadDown\nwait 1\nA\nwait 3\nA\nwait 2\nA\nwait 3\n");
        int before = screen.IndexOf("Healing Potion\n(1)");
        Assert.True(before >= 0, screen);
        Assert.True(screen.IndexOf("Healing Potion\n(2)", before) > before, screen);
        Assert.Contains("Current ED: 900", screen);
    }

    [Fact]
    public void SaveGameSaves()
    {
        string screen = Run("DPadDown\nwait 1\nDPadDown\nwait 1\nA\nwait 4\n");
        Assert.Contains("Saving, please wait...", screen);
    }

    [Fact]
    public void ContinueStoryLeavesForTheNextMission()
    {
        string screen = Run("DPadUp\nwait 1\nA\nwait 2\nA\nwait 4\nA\nwait 20\n");
        int leave = screen.IndexOf("Leave headquarters and start next mission?");
        Assert.True(leave >= 0, screen);
        int outro = screen.IndexOf("Good luck out there.", leave);
        Assert.True(outro > leave, screen);
        Assert.True(screen.IndexOf("Mission 2. Check the objectives and move out.", outro) > outro, screen);
    }
}

using Xunit;

/// <summary>
/// Headquarters in the full version, reached by Continue Story with a level 2 save (1000 ED, 500
/// EXP, one healing potion, Lina's Ability Charge fully upgraded); its menu opens on Manage
/// Characters, and that on Lina's Health.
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
    public void UpgradesAreRefusedWithoutEnoughExpAndWhenFullyUpgraded()
    {
        // Health for 200 leaves 300, short of the next 350; A closes that, Up wraps to Ability
        // Charge.
        string screen = Run("A\nwait 3\nA\nwait 2\nA\nwait 3\nA\nwait 2\nA\nwait 2\nDPadUp\nwait 1\nA\nwait 2\n");
        int bought = screen.IndexOf("Current EXP: 300");
        Assert.True(bought >= 0, screen);
        int short_of_exp = screen.IndexOf("You do not have enough EXP to acquire this upgrade.", bought);
        Assert.True(short_of_exp > bought, screen);
        Assert.True(screen.IndexOf("This character is already fully upgraded in this", short_of_exp) > short_of_exp, screen);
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
    public void ContinueStoryLeavesForTheNextMissionWhereTheUpgradeShows()
    {
        // Lina's Health +10 is bought and B leaves the upgrades; Up, A, A leave headquarters; A
        // through the outro, the mission's start and its objectives; in the first turn B drops
        // Paul and LB moves to Lina.
        string screen = Run("A\nwait 3\nA\nwait 2\nA\nwait 3\nB\nwait 2\nDPadUp\nwait 1\nA\nwait 2\nA\nwait 4\n" +
            "A\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\n" +
            "wait 10\nB\nwait 2\nLeftShoulder\nwait 2\n");
        int leave = screen.IndexOf("Leave headquarters and start next mission?");
        Assert.True(leave >= 0, screen);
        int outro = screen.IndexOf("Good luck out there.", leave);
        Assert.True(outro > leave, screen);
        int mission = screen.IndexOf("Mission 2. Check the objectives and move out.", outro);
        Assert.True(mission > outro, screen);
        Assert.True(screen.IndexOf("Lina\nHealth\n90/90", mission) > mission, screen);
    }
}

using Xunit;

[Collection("Game")]
public class MissionJobTests
{
    const string ToMission = GameRunner.ToMainMenu + "A\nwait 1\nA\nwait 14\n";

    /// <summary>Gameplay/CompleteLevel from the debug menu: Back, Up twice to Gameplay/, A, then
    /// down to CompleteLevel and A; Back closes the menu.</summary>
    const string CompleteLevel = "Back\nwait 2\nDPadUp\nwait 1\nDPadUp\nwait 1\nA\nwait 1\n" +
        "DPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nwait 1\nA\nwait 1\nBack\nwait 4\n";

    [Fact]
    public void CompletedMissionIsDebriefedThenTheTrialGoesToHeadquartersWithoutSaving()
    {
        string screen = GameRunner.Run(ToMission + CompleteLevel +
            "A\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 10\nA\nwait 3\nA\nwait 3\n");
        int debrief = screen.IndexOf("Turns taken:");
        Assert.True(debrief >= 0, screen);
        Assert.Contains("ED earnt:\n1500", screen);
        Assert.True(screen.IndexOf("Welcome back. Get ready for mission 2.", debrief) > debrief, screen);
        Assert.DoesNotContain("Autosaving", screen);
    }

    [Fact]
    public void TheFullVersionAutosavesOnArrivalAtHeadquarters()
    {
        string screen = GameRunner.Run(ToMission + CompleteLevel +
            "A\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 10\nA\nwait 3\nA\nwait 3\n", true, null);
        int save = screen.IndexOf("Autosaving, please wait...");
        Assert.True(save >= 0, screen);
        Assert.True(screen.IndexOf("Welcome back. Get ready for mission 2.", save) > save, screen);
    }
}

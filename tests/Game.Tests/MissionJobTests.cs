using Xunit;

[Collection("Game")]
public class MissionJobTests
{
    const string ToMission = GameRunner.ToMainMenu + "A\nwait 1\nA\nwait 14\n";

    /// <summary>Back opens the debug menu; Up twice to Gameplay/ (in a mission before any move),
    /// A opens it.</summary>
    const string ToGameplayDebugMenu = "Back\nwait 2\nDPadUp\nwait 1\nDPadUp\nwait 1\nA\nwait 1\n";

    /// <summary>Gameplay/CompleteLevel from the debug menu: down to CompleteLevel and A; Back
    /// closes the menu.</summary>
    const string CompleteLevel = ToGameplayDebugMenu +
        "DPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nDPadDown\nwait 1\nA\nwait 1\nBack\nwait 4\n";

    [Fact]
    public void TheFullVersionAutosavesOnArrivalAtHeadquarters()
    {
        string screen = GameRunner.Run(ToMission + CompleteLevel +
            "A\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 10\nA\nwait 3\nA\nwait 3\n", true, null);
        int save = screen.IndexOf("Autosaving, please wait...");
        Assert.True(save >= 0, screen);
        Assert.True(screen.IndexOf("Welcome back. Get ready for mission 2.", save) > save, screen);
    }

    /// <summary>From the mission start through its conversation (Up and A pick the first answer),
    /// the objectives and the two tutorial boxes to the first turn, with the lead selected (the
    /// character select starts on Paul or Lina at random).</summary>
    const string ToFirstTurnWithTheLeadSelected = ToMission +
        "A\nwait 3\nA\nwait 3\nA\nwait 3\nDPadUp\nwait 2\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\n";

    /// <summary>Two squares forward with the left stick, then A moves the lead there.</summary>
    const string MoveTwoSquares = "LeftThumbstickUp\nwait 1\nLeftThumbstickUp\nwait 1\nA\nwait 6\n";

    /// <summary>Past the enemy's line, select the lead again, RB to the next target and A shoots.</summary>
    const string Attack = "A\nwait 3\nA\nwait 3\nA\nwait 3\nRightShoulder\nwait 2\nA\nwait 8\n";

    [Fact]
    public void MoveCostsTheRouteApAndSpottingAnEnemyStartsItsConversation()
    {
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + MoveTwoSquares);
        int start = screen.IndexOf("Turn 1\nPlayer Phase");
        Assert.True(start >= 0, screen);
        int move = screen.IndexOf("12 - 2 AP", start);
        Assert.True(move > start, screen);
        Assert.True(screen.IndexOf("Intruders! Open fire!", move) > move, screen);
    }

    [Fact]
    public void AttackShowsItsEstimateThenTheDamageDone()
    {
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + MoveTwoSquares + Attack);
        int estimate = screen.IndexOf("Est. Damage:");
        Assert.True(estimate >= 0, screen);
        Assert.Matches("\n-[0-9]+\n", screen.Substring(estimate));
        Assert.Contains("6/12", screen.Substring(estimate));
    }

    [Fact]
    public void EndTurnAsksThenTheEnemyPhasePlaysThenTurnTwo()
    {
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + MoveTwoSquares + Attack + "Y\nwait 2\nA\nwait 20\n");
        int ask = screen.IndexOf("Some characters still have remaining AP.");
        Assert.True(ask >= 0, screen);
        int enemy = screen.IndexOf("Enemy Phase", ask);
        Assert.True(enemy > ask, screen);
        Assert.True(screen.IndexOf("Turn 2", enemy) > enemy, screen);
    }

    [Fact]
    public void CancellingAnItemBringsBackTheAttackTargets()
    {
        // Past the enemy's line the lead is selected again; Y lists the items and the potion is
        // picked, then B twice backs out to the command, where RB goes to the enemy and A shoots.
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + MoveTwoSquares + "A\nwait 3\nA\nwait 3\nA\nwait 3\n" +
            "Y\nwait 3\nDPadDown\nwait 2\nDPadUp\nwait 2\nA\nwait 3\nB\nwait 3\nB\nwait 3\nRightShoulder\nwait 2\nA\nwait 8\n");
        int list = screen.IndexOf("Select Item");
        Assert.True(list >= 0, screen);
        Assert.True(screen.IndexOf("Est. Damage:", list) > list, screen);
    }

    [Fact]
    public void UsingAnItemSpendsApAndTakesItFromTheInventory()
    {
        // Y lists the items; Down then Up highlights the healing potion, A picks it, A uses it on
        // the target under the cursor (the lead); then A selects the lead again and Y lists what is left.
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected +
            "Y\nwait 3\nDPadDown\nwait 2\nDPadUp\nwait 2\nA\nwait 3\nA\nwait 5\nA\nwait 3\nY\nwait 3\n");
        int list = screen.IndexOf("Select Item\nHealing Potion (2)\nAP Cost: 2");
        Assert.True(list >= 0, screen);
        int used = screen.IndexOf("10/12", list);
        Assert.True(used > list, screen);
        Assert.True(screen.IndexOf("Healing Potion (1)", used) > used, screen);
    }

    [Fact]
    public void PauseMenuReturnsToTheTitleAfterItsConfirm()
    {
        // Start pauses; Up wraps to Return to Main Menu; A asks, A confirms.
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + "Start\nwait 2\nDPadUp\nwait 1\nA\nwait 2\nA\nwait 20\n");
        int pause = screen.IndexOf("Resume\nObjectives\nOptions\nRestart Mission\nReturn to Main Menu\nPause");
        Assert.True(pause >= 0, screen);
        int ask = screen.IndexOf("All progress made on this level will be lost.", pause);
        Assert.True(ask > pause, screen);
        Assert.True(screen.IndexOf("Press Start", ask) > ask, screen);
    }

    [Fact]
    public void KillingThePatrolCompletesTheMissionThenTheTrialGoesToHeadquartersWithoutSaving()
    {
        // Gameplay/GameModePlayGame/DebugInfiniteAP from the debug menu, so that the lead alone can
        // shoot eight times (A on the lead, RB to the nearest living enemy, A): damage is rolled,
        // and the patrol falls in four to seven. The presses left over, and A after that, go
        // through the end conversation, the debriefing and the headquarters intro.
        const string infiniteAp = ToGameplayDebugMenu + "A\nwait 1\n" +
            "DPadDown\nwait 1\nDPadDown\nwait 1\nDPadDown\nwait 1\nA\nwait 1\nBack\nwait 2\n";
        const string shot = "A\nwait 3\nRightShoulder\nwait 2\nA\nwait 8\n";
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + infiniteAp + MoveTwoSquares + Attack +
            shot + shot + shot + shot + shot + shot + shot +
            "wait 5\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 3\nA\nwait 10\nA\nwait 3\nA\nwait 3\n");
        int complete = screen.IndexOf("Mission Complete");
        Assert.True(complete >= 0, screen);
        int debrief = screen.IndexOf("Enemies defeated:\n2", complete);
        Assert.True(debrief > complete, screen);
        Assert.True(screen.IndexOf("Welcome back. Get ready for mission 2.", debrief) > debrief, screen);
        Assert.DoesNotContain("Autosaving", screen);
    }

    [Fact]
    public void UsingTheChargedAbilitySpendsItsAp()
    {
        // Gameplay/ChargeAbilities from the debug menu; X lists the lead's ability (Paul's Heal or
        // Lina's EMP Stun), A picks it, RB moves to the first target, A uses it; LB brings the
        // cursor back to the lead.
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected +
            ToGameplayDebugMenu + "DPadDown\nwait 1\nA\nwait 1\nBack\nwait 2\n" +
            "X\nwait 3\nA\nwait 3\nRightShoulder\nwait 2\nA\nwait 5\nLeftShoulder\nwait 2\n");
        int list = screen.IndexOf("Select Ability");
        Assert.True(list >= 0, screen);
        int cost = screen.IndexOf("AP Cost: 4", list);
        Assert.True(cost > list, screen);
        Assert.True(screen.IndexOf("8/12", cost) > cost, screen);
    }

    [Fact]
    public void LosingEveryUnitFailsTheMissionThenAReturnsToTheTitle()
    {
        // After the move (and the conversation it starts), the player only ends turns: Y, then A
        // past the remaining-AP confirm. The patrol shot both units down in the fourth enemy phase
        // when this was written; six leave room for its rolls. A on "Mission Failed" goes to the
        // title.
        const string endTurn = "Y\nwait 2\nA\nwait 25\n";
        string screen = GameRunner.Run(ToFirstTurnWithTheLeadSelected + MoveTwoSquares + "A\nwait 3\nA\nwait 3\n" +
            endTurn + endTurn + endTurn + endTurn + endTurn + endTurn + "A\nwait 5\n");
        int failed = screen.IndexOf("Mission Failed");
        Assert.True(failed >= 0, screen);
        Assert.True(screen.IndexOf("Press Start", failed) > failed, screen);
    }
}

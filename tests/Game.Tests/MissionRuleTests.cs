/*
 * Gathers rule checks on mission parts built in memory: enemy targeting, camera tweening with no
 * game mode, drawing combat info after a content reload, keyboard prompt icons, and loading and
 * healing a character made by name. Most of them reuse InventoryItemTests.NewMission for the grid,
 * population and GUI.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("Game")]
public class MissionRuleTests
{
    [Fact]
    public void AnAutoRifleRobotAimsAtTheNearestTargetOutOfCover()
    {
        // Paul is listed first; Lina, standing in the open, is nearer to the robot.
        InventoryItemTests.NewMission();
        VehicleManager.Init(null);
        // The trooper is stunned so that the next enemy move is the robot's.
        PopulationManager.GetCharacter("Trooper").Stun();
        PopulationManager.AddCharacter(new GridCharacterDef("Bot", "StrikeBot", 0, new GridPosition(13, 14), Alliance.Enemy, false, false, 0));
        AllianceManager enemies = new AllianceManager(Alliance.Enemy);
        enemies.StartTurn();
        Assert.True(enemies.DoNextMove());
        // The robot at (13,14) is 1 across and 4 up from Lina at (12,10) but 3 across from Paul at
        // (10,10), so nearness wins over list order.
        Assert.Equal("Lina", enemies.m_CurrentTarget.GetName());
    }

    [Fact]
    public void ATweeningCameraGivenViewsMovesToThemWithNoGameModeRunning()
    {
        Profiler.Init();
        // Each frame lasts 0.1 s, the same as the tween time set below, so one Update completes
        // the move.
        Time.SetGameTime(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1), TimeSpan.Zero, TimeSpan.FromSeconds(0.1)));
        TweeningCamera camera = new TweeningCamera();
        camera.AddCameraView(new TweeningCameraView(new Vector3(0, 5, 0), Quaternion.Identity));
        camera.SetNextTweenTimeOnly(0.1f);
        camera.Update();
        Assert.Equal(new Vector3(0, 5, 0), camera.GetPosition());
    }

    [Fact]
    public void CombatInfoDrawsAfterAContentReload()
    {
        InventoryItemTests.NewMission();
        CombatInfoComponent info = GuiManager.GetCombatInfoComponent();
        info.Clear();
        info.AddInfo("+ Flanking");
        info.LoadContent(new Game().Content);
        info.Draw();
    }

    [Fact]
    public void PromptsHaveKeyIconsAfterKeyboardInput()
    {
        InventoryItemTests.NewMission();
        PromptComponent prompts = GuiManager.GetPromptComponent();
        prompts.SetPrompt("B", "Preview");
        InputManager.SetLastInputType(InputManager.InputType.Keyboard);
        // The finally restores gamepad input so later tests in the collection are not left on
        // keyboard input.
        try
        {
            Assert.NotNull(prompts.GetButtonTexture("A"));
            Assert.NotNull(prompts.GetButtonTexture("B"));
        }
        finally
        {
            InputManager.SetLastInputType(InputManager.InputType.GamePad);
        }
    }

    [Fact]
    public void ACharacterMadeByNameLoadsAndHealsUpToItsHealth()
    {
        InventoryItemTests.NewMission();
        GridCharacter guard = new GridCharacter("Guard", 1.0f, new[] { "Trooper\\EliteTrooper_Head" });
        Game game = new Game();
        game.Content.RootDirectory = "Content";
        guard.Load(game.Content);
        guard.m_Health = 40;
        // 40 plus 30 gives 70.
        guard.Heal(30);
        Assert.Equal(70, guard.GetHealth());
    }
}

/*
 * Sets up a small mission grid with two player characters and one enemy. It checks the rules for
 * one character using a healing potion and a revive potion on a target square.
 */
using Microsoft.Xna.Framework;
using Xunit;

[Collection("Game")]
public class InventoryItemTests
{
    /// <summary>Paul and Lina on a fresh grid, set up as the game's LoadContent does.</summary>
    internal static void NewMission()
    {
        Game game = new Game();
        game.Content.RootDirectory = "Content";
        GraphicsManager.Create(game);
        GraphicsManager.Init();
        EffectManager.Init(game.Content);
        Text.Init(game.Content);
        CharacterTypes.LoadTypes();
        GuiManager.Init();
        GuiManager.LoadContent(game.Content);
        Grid.Init();
        Grid.Clear();
        PopulationManager.Init(game.Content);
        Profile.SetCurrentProfile(null);
        Profile.SetCurrentProfile(new Profile());
        PopulationManager.AddCharacter(new GridCharacterDef("Paul", "Paul", 0, new GridPosition(10, 10), Alliance.Player, false, false, 0));
        PopulationManager.AddCharacter(new GridCharacterDef("Lina", "BWom0002", 0, new GridPosition(12, 10), Alliance.Player, false, false, 0));
        PopulationManager.AddCharacter(new GridCharacterDef("Trooper", "Trooper_Helmet2", 0, new GridPosition(11, 12), Alliance.Enemy, false, false, 0));
    }

    [Fact]
    public void HealingPotionHealsAnAllyInRangeAndRefusesOthers()
    {
        NewMission();
        GridCharacter paul = PopulationManager.GetCharacter("Paul");
        GridCharacter lina = PopulationManager.GetCharacter("Lina");
        // Health is lowered directly so the heal has room to show.
        lina.m_Health = 10;
        InventoryItem potion = new InventoryItem(InventoryItemType.HealingPotion);

        // An enemy, an empty square and a square out of range are refused.
        Assert.False(potion.Use(paul, new GridPosition(11, 12)));
        Assert.False(potion.Use(paul, new GridPosition(20, 20)));
        // Square (16,10) is six squares from the user at (10,10).
        Assert.False(potion.Use(paul, new GridPosition(16, 10)));
        Assert.Equal(10, lina.GetHealth());

        Assert.True(potion.Use(paul, lina.GetGridPosition()));
        // The potion restores 50: 10 becomes 60.
        Assert.Equal(60, lina.GetHealth());

        // A revive is only for the fallen.
        Assert.False(new InventoryItem(InventoryItemType.RevivePotion).Use(paul, lina.GetGridPosition()));
    }
}

/*
 * Saves a profile with one added item to a storage device and loads it back, checking that the
 * inventory's contents survive.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[Collection("Game")]
public class InventoryTests
{
    [Fact]
    public void InventorySurvivesAProfileSaveAndLoad()
    {
        Game game = new Game();
        GraphicsManager.Create(game);
        Text.Init(game.Content);
        Profile.SetCurrentProfile(null);
        Profile profile = new Profile();
        profile.m_Inventory.AddItem(InventoryItemType.AbilityRecharge);
        Profile.SetCurrentProfile(profile);
        Profile.SetStorageDevice(new StorageDevice());
        Assert.True(Profile.Save());

        Profile.SetCurrentProfile(null);
        Assert.True(Profile.Load());
        Inventory loaded = Profile.GetCurrentProfile().m_Inventory;
        // A new profile starts with items of its own: the loaded inventory holds five, two of them
        // healing potions, and the added Ability Recharge comes last.
        Assert.Equal(5, loaded.GetItems().Count);
        Assert.Equal(2, loaded.GetNumberOfItem(InventoryItemType.HealingPotion));
        Assert.Equal(1, loaded.GetNumberOfItem(InventoryItemType.AbilityRecharge));
        Assert.Equal("Ability Recharge", loaded.GetItems()[4].GetName().GetString());
        // Removes the saved profile folder from the working directory.
        Directory.Delete(Path.Combine("Storage", "Miasma"), true);
    }
}

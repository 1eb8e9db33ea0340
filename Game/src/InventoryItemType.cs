/// <summary>
/// Item kinds numbered from 0. Count is 5, the number of kinds before it; None comes after Count,
/// outside 0 to Count-1.
/// </summary>
public enum InventoryItemType
{
    HealingPotion = 0,
    RevivePotion,
    HealingPotionPlus,
    RevivePotionPlus,
    AbilityRecharge,
    Count,
    None
};

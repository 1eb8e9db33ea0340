/// <summary>
/// The shop's data for each item, indexed by InventoryItemType.
/// </summary>
public class InventoryItemInfo
{
    /// <summary>
    /// Entry i belongs to the item type whose value is i; InventoryItem reads names and
    /// descriptions this way.
    /// </summary>
    public static readonly string[] ITEM_NAME =
    {
        "Healing Potion",
        "Revive Potion",
        "Healing Potion Plus",
        "Revive Potion Plus",
        "Ability Recharge",
    };

    /// <summary>
    /// One description per name, in the same order.
    /// </summary>
    public static readonly string[] ITEM_DESCRIPTION =
    {
        "Restores some of an ally's health.",
        "Brings a fallen ally back to the fight with some health.",
        "Restores a large amount of an ally's health.",
        "Brings a fallen ally back to the fight with a large amount of health.",
        "Fully recharges an ally's special ability.",
    };

    /// <summary>
    /// Prices, in the same order as the names.
    /// </summary>
    public static readonly int[] ITEM_COST =
    {
        100,
        200,
        250,
        400,
        300,
    };

    /// <summary>
    /// Private, so the class only holds these static tables.
    /// </summary>
    private InventoryItemInfo()
    {
    }
}

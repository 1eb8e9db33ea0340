/// <summary>
/// Plain data for one selectable entry: a name, a description, a quantity, an AP cost, and an
/// optional inventory item and ability, which start empty, zero or null.
/// </summary>
public class ChoiceItem
{
    public TALDEVANString m_Name;
    public TALDEVANString m_Description;
    public int m_Quantity;
    public int m_APCost;
    public InventoryItem m_FirstInventoryItem;
    public SpecialAbility m_Ability;

    public ChoiceItem()
    {
        m_Name = new TALDEVANString();
        m_Description = new TALDEVANString();
        m_Quantity = 0;
        m_APCost = 0;
        m_FirstInventoryItem = null;
        m_Ability = null;
    }
}

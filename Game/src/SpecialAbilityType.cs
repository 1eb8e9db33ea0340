/// <summary>
/// Special abilities Heal, Grenade, Stealth and Stun, with None as the default zero.
/// </summary>
public enum SpecialAbilityType
{
    None,
    Heal,
    Grenade,
    Stealth,
    Stun,
};

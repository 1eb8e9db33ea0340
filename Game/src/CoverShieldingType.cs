/// <summary>
/// Shielding a cover piece gives: None, Full or Low_Cover; CoverType defaults to Full.
/// </summary>
public enum CoverShieldingType
{
    None,
    Full,
    Low_Cover,
};

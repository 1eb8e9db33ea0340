/// <summary>
/// Five upgrade categories numbered from 0; Count is 5, their number.
/// </summary>
public enum UpgradeCategory
{
    Health = 0,
    AP,
    Attack,
    Defense,
    AbilityRecharge,
    Count,
};

/// <summary>
/// Lists the sides Player, Ally and Enemy, with None fixed at zero so a default value is None.
/// </summary>
public enum Alliance
{
    None = 0,
    Player,
    Ally,
    Enemy
};

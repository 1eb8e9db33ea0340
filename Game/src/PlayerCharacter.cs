/// <summary>
/// The two player characters; the first member is the default zero value.
/// </summary>
public enum PlayerCharacter
{
    Paul,
    Lina,
};

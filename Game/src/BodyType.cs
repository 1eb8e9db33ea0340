/// <summary>
/// Three body kinds: Male, Female and Robot; Male is the default zero value.
/// </summary>
public enum BodyType
{
    Male,
    Female,
    Robot,
};

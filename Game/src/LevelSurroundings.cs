/// <summary>
/// Surroundings a level can have: None, Cityscape or Building; None is the default.
/// </summary>
public enum LevelSurroundings
{
    None,
    Cityscape,
    Building,
};

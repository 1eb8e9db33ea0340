/// <summary>
/// Kinds of trigger for a conversation, from level start to level end; None is the default.
/// </summary>
public enum ConversationTrigger
{
    None,
    StartLevel,
    CharacterActivated,
    ReachPoint,
    DefeatAllEnemies,
    EndLevel,
};

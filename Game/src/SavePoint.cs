/// <summary>
/// Two save points, HQ_PreConversation then HQ; the first is the default.
/// </summary>
public enum SavePoint
{
    HQ_PreConversation,
    HQ,
};

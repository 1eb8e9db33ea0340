/// <summary>
/// Choices for what counts as no-go: the bounding box, everything else, or nothing.
/// </summary>
public enum NoGoType
{
    BoundingBoxIsNoGo,
    EverythingElseIsNoGo,
    NothingIsNoGo,
};

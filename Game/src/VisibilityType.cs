/// <summary>
/// Visible everywhere, or only in the editor; Visible is the default, as CoverType uses.
/// </summary>
public enum VisibilityType
{
    Visible,
    Visible_EditorOnly,
};

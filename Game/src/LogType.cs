/// <summary>
/// Log severities numbered Error 0, Warning 1 and Info 2.
/// </summary>
public enum LogType
{
    Error = 0,
    Warning,
    Info
};

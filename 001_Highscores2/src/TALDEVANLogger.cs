using System.Diagnostics;
using Microsoft.Xna.Framework;

public class TALDEVANLogger
{
    public static void Init()
    {
    }

    /// <summary>
    /// The type argument is ignored; every message goes to the trace listeners.
    /// </summary>
    public static void Log(LogType type, string text)
    {
        System.Diagnostics.Trace.WriteLine(text);
    }

    private static void Output(string text)
    {
    }

    private TALDEVANLogger()
    {
        
    }
}

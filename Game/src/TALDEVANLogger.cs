using System.Diagnostics;
using Microsoft.Xna.Framework;

public class TALDEVANLogger
{
    private static TextWriterTraceListener s_Listener;

    /// <summary>
    /// Sends the log to standard error, once however often it is called.
    /// </summary>
    public static void Init()
    {
        if (s_Listener == null)
        {
            s_Listener = new TextWriterTraceListener(System.Console.Error);
            Trace.Listeners.Add(s_Listener);
            Trace.AutoFlush = true;
        }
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

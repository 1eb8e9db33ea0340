using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Times named sections of each frame. Start and End pair up and may nest; Update begins a new
/// frame, and Draw lists the last frame's sections and their milliseconds when the debug value is on.
/// </summary>
public class Profiler
{
    private static DebugBool s_DrawProfile = new DebugBool("Graphics/PrintProfiler", false);

    private static Stopwatch s_Clock;
    private static Stack<KeyValuePair<string, double>> s_OpenSections;
    private static List<KeyValuePair<string, double>> s_ThisFrame;
    private static List<KeyValuePair<string, double>> s_LastFrame;

    public static void Init()
    {
        s_Clock = Stopwatch.StartNew();
        s_OpenSections = new Stack<KeyValuePair<string, double>>();
        s_ThisFrame = new List<KeyValuePair<string, double>>();
        s_LastFrame = new List<KeyValuePair<string, double>>();
    }

    public static void Update()
    {
        List<KeyValuePair<string, double>> last = s_LastFrame;
        s_LastFrame = s_ThisFrame;
        s_ThisFrame = last;
        s_ThisFrame.Clear();
        s_OpenSections.Clear();
    }

    public static void Start(string name)
    {
        s_OpenSections.Push(new KeyValuePair<string, double>(name, s_Clock.Elapsed.TotalMilliseconds));
    }

    public static void End()
    {
        // An End without its Start (the frame began inside a section) is ignored.
        if (s_OpenSections.Count == 0)
        {
            return;
        }
        KeyValuePair<string, double> section = s_OpenSections.Pop();
        s_ThisFrame.Add(new KeyValuePair<string, double>(section.Key, s_Clock.Elapsed.TotalMilliseconds - section.Value));
    }

    public static void Draw()
    {
        if (!s_DrawProfile)
        {
            return;
        }
        float y = 100.0f;
        foreach (KeyValuePair<string, double> section in s_LastFrame)
        {
            TALDEVANString line = Text.GetNewString();
            line.Format(section.Key + ": ", (float)section.Value, " ms");
            Text.AddText(line, 50.0f, y);
            y += 15.0f;
        }
    }
}

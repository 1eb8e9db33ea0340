// Stand-in for XNA Framework 3.1 on the Xbox 360: Thread.SetProcessorAffinity pins a thread to a
// hardware thread there; off the Xbox it does nothing.
public static class XboxThreadExtensions
{
    public static void SetProcessorAffinity(this System.Threading.Thread thread, params int[] hardwareThreads) { }
}

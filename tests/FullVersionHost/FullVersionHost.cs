using Microsoft.Xna.Framework.GamerServices;

/// <summary>
/// Test helper: runs the game's Program.Main as the full version, for the tests of the paths
/// that only a paid game reaches.
/// </summary>
public static class FullVersionHost
{
    public static void Main(string[] args)
    {
        Guide.SimulateTrialMode = false;
        typeof(Miasma.MiasmaGame).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }
}

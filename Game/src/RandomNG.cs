using System;

/// <summary>
/// The game's one random number generator, seeded from the clock by Init.
/// </summary>
public class RandomNG
{
    private static Random s_Random = new Random();

    public static void Init()
    {
        s_Random = new Random(Environment.TickCount);
    }

    /// <summary>From 0 up to, not including, 1.</summary>
    public static float GetFloat()
    {
        return (float)s_Random.NextDouble();
    }

    /// <summary>From 0 up to, not including, max.</summary>
    public static float GetFloat(float max)
    {
        return GetFloat() * max;
    }

    public static float GetFloat(float min, float max)
    {
        return min + GetFloat() * (max - min);
    }

    /// <summary>From 0 up to, not including, max; 0 when max is 0 or less.</summary>
    public static int GetInt(int max)
    {
        return max > 0 ? s_Random.Next(max) : 0;
    }

    public static bool GetBool()
    {
        return s_Random.Next(2) == 0;
    }
}

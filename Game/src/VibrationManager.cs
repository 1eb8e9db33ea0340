using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwampLib;

/// <summary>
/// Keeps track of all of the vibration sources in the game and combines them to create the
/// final vibration.
/// </summary>
public class VibrationManager
{
    // Stores all of the vibration sources in the console
    private static Pool<VibrationSource> s_SourcePool;

    // Stores the sources that we are using
    private static List<VibrationSource> s_ActiveSourcesList;

    private VibrationManager()
    {
    }

    /// <summary>
    /// Initialise the VibrationManager
    /// </summary>
    public static void Init()
    {
        // The pool and the list start with room for 32 sources.
        s_SourcePool = new Pool<VibrationSource>(32);
        s_ActiveSourcesList = new List<VibrationSource>(32);
    }

    /// <summary>
    /// Create a vibration source
    /// </summary>
    /// <param name="lifetime">The amount of time to play the vibration for</param>
    /// <param name="small_motor">The value of the small motor where 0.0f is not running, and 1.0f is at maximum speed</param>
    /// <param name="large_motor">The value of the large motor where 0.0f is not running, and 1.0f is at maximum speed</param>
    public static void AddSource(float lifetime, float small_motor, float large_motor)
    {
        // Nothing is queued when the current profile has vibration turned off.
        if (Profile.GetCurrentProfile().m_Vibration)
        {
            VibrationSource v_source = s_SourcePool.Get().Item;

            v_source.Set(lifetime, small_motor, large_motor);

            s_ActiveSourcesList.Add(v_source);
        }
    }

    /// <summary>
    /// Kill all of the current vibration sources
    /// </summary>
    public static void KillAllVibration()
    {
        // Clearing the pool and the active list together keeps a source from being active once it
        // is out of the pool.
        s_SourcePool.Clear();
        s_ActiveSourcesList.Clear();
    }

    /// <summary>
    /// Apply the vibration from all of the vibration sources to the appropriate vibration motors
    /// </summary>
    public static void Update()
    {
        // Stop all the vibration 
        if (Time.IsPaused())
        {
            // While paused, the motors are stopped and the sources neither age out nor get
            // removed.
            GamePad.SetVibration(InputManager.GetControllingPlayerIndex(), 0.0f, 0.0f);
            return;
        }

        float sm = 0.0f;
        float lg = 0.0f;

        int i = 0;
        while(i < s_ActiveSourcesList.Count)
        {
            VibrationSource v_source = s_ActiveSourcesList[i];

            if (v_source.IsDead())
            {
                s_SourcePool.Return(v_source);

                // The index only advances when nothing was removed, so the next source moves into
                // slot i and is not skipped.
                s_ActiveSourcesList.RemoveAt(i);
            }
            else
            {
                v_source.GetVibration(ref sm, ref lg);

                ++i;
            }
        }

        // The summed sources can go over 1, so each motor is clamped to the 0 to 1 range.
        sm = MathHelper.Clamp(sm, 0.0f, 1.0f);
        lg = MathHelper.Clamp(lg, 0.0f, 1.0f);

        // SetVibration takes the large (left) motor first, then the small (right) one.
        GamePad.SetVibration(InputManager.GetControllingPlayerIndex(), lg, sm);
    }
}

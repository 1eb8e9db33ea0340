/*
 * Keeps two clocks that advance from the XNA GameTime stored each frame: one stops while paused
 * and the other always runs. SetGameTime must be called before Update or any elapsed-time getter,
 * because they all read the stored GameTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public class Time
{
	public static void SetGameTime(GameTime time)
	{
		s_GameTime = time;
	}

	public static void Update()
	{
		s_TimePauseIndependent += (float)s_GameTime.ElapsedGameTime.TotalSeconds;

		if (s_Paused == false)
		{
			s_Time += (float)s_GameTime.ElapsedGameTime.TotalSeconds;
		}
	}

	public static void SetPaused(bool paused)
	{
		s_Paused = paused;
	}

	public static bool IsPaused()
	{
		return s_Paused;
	}

	public static float GetTime()
	{
		return s_Time;
	}

	public static float GetTimePauseIndependent()
	{
		return s_TimePauseIndependent;
	}

	public static float GetElapsedTime()
	{
		// Returns zero while paused, so per-frame motion scaled by this value stops.
		return s_Paused ? 0.0f : (float)s_GameTime.ElapsedGameTime.TotalSeconds;
	}

	public static float GetElapsedTimePauseIndependent()
	{
		return (float)s_GameTime.ElapsedGameTime.TotalSeconds;
	}

	static Time()
	{
	}

	private Time()
	{
	}

	private static GameTime s_GameTime		= null;
	private static bool s_Paused			= false;
	private static float s_Time				= 0.0f;
	private static float s_TimePauseIndependent = 0.0f;
}

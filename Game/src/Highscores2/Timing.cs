using System;
using System.Diagnostics;

namespace Highscores2
{
	public class Timing
	{
		private static Stopwatch timer;
		private static long baseTicks;
		private static double tickScale;

		public static void Init()
		{
			baseTicks = DateTime.Now.Ticks;
			timer = Stopwatch.StartNew();
			// Converts Stopwatch ticks to DateTime ticks (ten million per second). A frequency of
			// 3,000,000 gives a scale of about 3.33.
			tickScale = 10.0e6 / Stopwatch.Frequency;
		}

		public static long NowTicks
		{
			get { return baseTicks + (long)(timer.ElapsedTicks * tickScale); }
		}

		/// <summary>
		/// Rescales the whole elapsed span, not only time from now on, so NowTicks can jump when
		/// this is called.
		/// </summary>
		public static void AdjustRate(double mul)
		{
			// Think of this as an adjustment to the 'speed' at which time is counted
			tickScale *= mul;

			// Note that this will be an atomic change as long as 
			// NowTicks is atomic, so either use a long or an appropriate 
			// lock for both.
		}

		public static void JumpTime(long ticks)
		{
			// Moves the clock by a fixed number of 100-nanosecond ticks. A negative value moves it
			// back.
			baseTicks += ticks;
		}
	}
}

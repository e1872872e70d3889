using System;
using System.Diagnostics;

namespace DownloadOrganiser
{
	/// <summary>
	/// A shared stopwatch for the render loop.
	/// </summary>
	public class HiResTimer
	{
		private static Stopwatch stopwatch = new Stopwatch();

		public static void Start()
		{
			HiResTimer.stopwatch.Start();
		}

		/// <summary>
		/// Stops the timer and sets its time back to zero.
		/// </summary>
		public static void Reset()
		{
			HiResTimer.stopwatch.Reset();
		}

		/// <summary>
		/// Seconds timed since the last Reset.
		/// </summary>
		public static double GetElapsedTime()
		{
			return HiResTimer.stopwatch.Elapsed.TotalSeconds;
		}
	}
}

/*
 * Counts calls in windows of at least 1000 ticks and returns the last finished window's count,
 * zero before one finishes.
 */
using System;

namespace DownloadOrganiser
{
	internal class FrameRate
	{
		static int lastTick;
		static int lastFrameRate;
		static int frameRate;

		public static int CalculateFrameRate()
		{
			if (System.Environment.TickCount - lastTick >= 1000)
			{
				lastFrameRate = frameRate;
				frameRate = 0;
				lastTick = System.Environment.TickCount;
			}
			frameRate++;
			return lastFrameRate;
		}
	}
}

/*
 * Plain value holder for loading time, total memory and frame rate figures.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public struct MaxPerformanceData
	{
		public TimeSpan	LoadingTime;
		public long		TotalMemory;
		public int		FPS;
	}
}

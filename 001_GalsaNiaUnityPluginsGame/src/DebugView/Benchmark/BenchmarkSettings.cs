/*
 * Option set that steers a benchmark run: the factory fills it per platform, and the benchmark
 * classes read it.
 */
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class BenchmarkSettings
	{
		public string TargetDirectory { get; set; }
		public bool CreateCsv { get; set; }
		public string CsvTargetFile { get; set; }
		public bool CreateNewDirectory { get; set; }
		public bool CreateScreenshots { get; set; }
		public bool SetQuality { get; set; }
		public bool DumpMemoryData { get; set; }
		public bool ChangeShots { get; set; }
		public bool CountPolys { get; set; }

		/// <summary>
		/// One shared set holding the episode ids, chapter names and scene ids to skip.
		/// </summary>
		public HashSet<string> SkipList { get; set; }

		/// <summary>
		/// Paths start null and other flags false, but memory dumps, shot changes and polygon
		/// counts default to on.
		/// </summary>
		public BenchmarkSettings()
		{
			SkipList = new HashSet<string>();
            DumpMemoryData = true;
            ChangeShots = true;
            CountPolys = true;
		}
	}
}

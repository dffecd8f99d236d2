/*
 * Chooses a BenchmarkSettings preset from Application.platform. Windows and Linux players get the
 * standalone preset, the OS X player gets its own, and PS3, Xbox 360 and Samsung TV players get
 * the console preset. Any other platform, including the editor, throws.
 */
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	using Application = UnityEngine.Application;

	public static class BenchmarkSettingsFactory
	{
		public static BenchmarkSettings BuildSettingsForCurrentPlatform()
		{
			if (Application.platform == RuntimePlatform.WindowsPlayer
				|| Application.platform == RuntimePlatform.LinuxPlayer)
				return BuildStandaloneSettings();
			if (Application.platform == RuntimePlatform.OSXPlayer)
				return BuildOsxSettings();
			if (Application.platform == RuntimePlatform.PS3
				|| Application.platform == RuntimePlatform.XBOX360
				|| Application.platform == RuntimePlatform.SamsungTVPlayer)
					return BuildConsoleSettings();
			throw new System.Exception("Unsupported Platform for Benchmark!");
		}

		/// <summary>
		/// The console preset turns off every output and measurement option and skips one scene id.
		/// CsvTargetFile is set, but it is only read when CreateCsv is true.
		/// </summary>
		private static BenchmarkSettings BuildConsoleSettings()
		{
			// The SkipList = {...} collection initializer adds to the set the constructor created
			// rather than replacing it.
			var settings = new BenchmarkSettings
			{
				CreateNewDirectory = false,
				CreateScreenshots = false,
				TargetDirectory = Application.dataPath,
				CreateCsv = false,
				CsvTargetFile = System.IO.Path.Combine(
											Application.dataPath,
											"benchmark.csv"),
				SetQuality = false,
				DumpMemoryData = false,
				ChangeShots = false,
				CountPolys = false,
				SkipList = {"scenes_e01c01_special_book_good"}
			};
			return settings;
		}

		private static BenchmarkSettings BuildStandaloneSettings()
		{
			BenchmarkSettings settings = new BenchmarkSettings();
			settings.CreateNewDirectory = true;
			settings.CreateScreenshots = true;
			// Goes two levels above dataPath; for example, /games/x/x_Data gives /games/x and then
			// /games.
			settings.TargetDirectory = System.IO.Directory.GetParent(Application.dataPath).Parent.FullName; 
			settings.CreateCsv = true;
			settings.CsvTargetFile = System.IO.Path.Combine(
				settings.TargetDirectory,
				"benchmark.csv");
			settings.SetQuality = true;
			return settings;
		}

		/// <summary>
		/// Writes under persistentDataPath and keeps the constructor defaults for the rest, so
		/// CreateCsv is false and CsvTargetFile is null.
		/// </summary>
		private static BenchmarkSettings BuildOsxSettings()
		{
			return new BenchmarkSettings
			{
				CreateNewDirectory = true,
				CreateScreenshots = true,
				TargetDirectory = Application.persistentDataPath,
				SetQuality = true
			};
		}
	}
}

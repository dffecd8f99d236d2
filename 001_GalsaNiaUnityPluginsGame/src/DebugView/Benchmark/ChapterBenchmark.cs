/*
 * Benchmarks one chapter. It reads the chapter's scenes.xml asset pool to get a sorted list of
 * scene ids, starts the chapter on the first one, then runs a SceneBenchmark for each scene in
 * turn and keeps them in order. Each scene run is awaited through Application.RunAsync before the
 * next begins, so scene runs never overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class ChapterBenchmark
	{
		private ChapterInfo _chapter;

		public ChapterInfo Chapter
		{
			get
			{
				return _chapter;
			}
		}

		private List<SceneBenchmark> _sceneBenchmarks;

		public List<SceneBenchmark> SceneBenchmarks
		{
			get
			{
				return _sceneBenchmarks;
			}
		}

		public ChapterBenchmark()
		{
			this._sceneBenchmarks = new List<SceneBenchmark>();
		}

		/// <summary>
		/// Collects the id attribute of each assetpool/asset element, leaving out scenes_start and
		/// any id in SkipList, then sorts with the default string comparison. For example, ids b,
		/// scenes_start, a give [a, b]. When scenes.xml does not exist, it returns an empty array.
		/// </summary>
		private string[] GetAvailableScenes(string episode, string chapter, BenchmarkSettings settings)
		{
			var logicPath = PathUtil.GetLogicChapterPath(episode, chapter);
			var scenesfile = System.IO.Path.Combine(logicPath, "scenes.xml");
			if (System.IO.File.Exists(scenesfile))
			{
				// Read the scene assetpool
				var xmlDoc = new System.Xml.XmlDocument();
				using (System.IO.FileStream fs = System.IO.File.OpenRead(scenesfile))
				{
					xmlDoc.Load(fs);
					fs.Close();
				}

				var scenes = new List<string>();
				foreach (System.Xml.XmlElement asset in xmlDoc.SelectNodes("assetpool/asset"))
				{
					var sceneName = asset.GetAttribute("id");
					if (sceneName == "scenes_start" || settings.SkipList.Contains(sceneName))
						continue;
					scenes.Add(sceneName);
				}
				scenes.Sort();
				return scenes.ToArray();
			}
			return new string[0];
		}

		internal System.Collections.IEnumerator RunChapterBenchmark(string episodeId, ChapterInfo chapter, DebugView view, string path, BenchmarkSettings settings)
		{
			Debug.Log("Running Benchmark on " + episodeId + ", " + chapter.ChapterName + ", " + view + ", " + path);
			_chapter = chapter;
			
			var availableScenes = GetAvailableScenes(episodeId, chapter.ChapterName, settings);
			// An empty list logs an error and ends with no scene benchmarks, yet EpisodeBenchmark
			// still adds this chapter.
			if (availableScenes.Length < 1)
			{
				Debug.LogError("No scenes found in " + episodeId + ", " + chapter.ChapterName);
				yield break;
			}

			#region LoadFirstScene
			
			Debug.Log(episodeId + ", " + chapter.ChapterName + ", " + availableScenes[0]);
			// StartChapterAsync is stepped by hand, and each value it yields is passed on, so this
			// coroutine waits exactly as long as the chapter load.
			var op = view.Application.StartChapterAsync (episodeId, chapter.ChapterName, null, availableScenes [0], null);
			while (op.MoveNext ())
				yield return op.Current;

			SceneBenchmark scene = new SceneBenchmark ();
			// The first scene's benchmark is added to _sceneBenchmarks like the others.
			yield return view.Application.RunAsync (scene.RunSceneBenchmark(availableScenes[0], view, path, settings));
			this._sceneBenchmarks.Add (scene);

			#endregion

			// Starts at 1 because the first scene was loaded and measured above.
			for (int i=1; i < availableScenes.Length; i++)
			{
				scene = new SceneBenchmark ();
				yield return view.Application.RunAsync (scene.RunSceneBenchmark(availableScenes[i], view, path, settings));
				this._sceneBenchmarks.Add (scene);
			}
		}
	}
}

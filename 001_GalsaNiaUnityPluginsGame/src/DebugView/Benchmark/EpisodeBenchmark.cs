/*
 * Benchmarks one episode. It runs a ChapterBenchmark for each chapter whose name is not in
 * SkipList, one after another through Application.RunAsync, and collects them in chapter order.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class EpisodeBenchmark
	{
		private EpisodeInfo _episode;

		public EpisodeInfo Episode
		{
			get
			{
				return _episode;
			}
		}

		private List<ChapterBenchmark> _chapterBenchmarks;

		public List<ChapterBenchmark> ChapterBenchmarks
		{
			get
			{
				return _chapterBenchmarks;
			}
		}

		public EpisodeBenchmark()
		{
			this._chapterBenchmarks = new List<ChapterBenchmark>();
		}

		internal IEnumerator RunEpisodeBenchmark(EpisodeInfo episode, global::GalsaNia.UnityPlugins.Game.DebugView.DebugView view, string path, BenchmarkSettings settings)
		{
			Debug.Log("Running Benchmark on " + episode + ", " + view + ", " + path);

			// Set before the loop because each chapter run needs the episode id.
			_episode = episode;
			foreach (var chapter in episode.Chapters)
			{
				if (settings.SkipList.Contains(chapter.ChapterName))
				{
					continue;
				}
				var cb = new ChapterBenchmark();
				// The chapter is added only after its run resumes this coroutine.
				yield return view.Application.RunAsync(cb.RunChapterBenchmark(_episode.Id, chapter, view, path, settings));
				this._chapterBenchmarks.Add(cb);
			}
		}
	}
}

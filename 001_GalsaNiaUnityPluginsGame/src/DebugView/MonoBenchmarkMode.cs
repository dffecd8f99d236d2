/*
 * Runs an endless chapter load and unload loop to track Mono memory. Choosing a chapter from the
 * menu starts RunLoopAsync, which loads the chapter, waits until the game is in play, measures
 * memory, returns to the main menu and measures again. Each cycle's figures are appended to
 * "mono_benchmark.txt" in the data path and prepended to an on-screen log. Each cycle also writes
 * a timestamped reference count report that includes per-type MonoBehaviour counts. Once started,
 * the menu is replaced by the log.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.Game.Core.Util;
using System.Text;
using GalsaNia.UnityPlugins.Game.Behaviours;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class MonoBenchmarkMode : DebugMode
	{
        private OptionsCollection _options;
        private bool _running;
        private string _log;

        public override string Name
        {
            get
            {
                return "Mono Benchmark Mode";
            }
        }

        public override string Description
        {
            get
            {
                return "Loads Chapter till the end of Time";
            }
        }

        public MonoBenchmarkMode(DebugView view) : base(view)
        {
            this._options = new OptionsCollection();

            // One header per episode with an option for each of its chapters. The ids are copied
            // into locals inside the loop so each lambda starts its own chapter.
            foreach(EpisodeInfo episode in view.Application.ChapterLoader.Episodes)
            {
                _options.AddHeader(episode.Id);
                foreach (ChapterInfo chapter in episode.Chapters)
                {
                    string episodeId = episode.Id;
                    string chapterId = chapter.ChapterName;
                    string startScene = chapter.StartScene;
                    _options.AddOption(chapter.ChapterName, () => RunLoop(episodeId, chapterId, startScene));
                }
            }
        }

        private void RunLoop(string episodeId, string chapterId, string startScene)
        {
            View.Application.RunAsync(RunLoopAsync(episodeId, chapterId, startScene));
        }

        private IEnumerator RunLoopAsync(string episodeId, string chapterId, string startScene)
        {
            _running = true;
            // Sent before the loop starts and left false for every load the loop performs.
            View.Application.SceneManager.SendLogicEnter = false;

			// Appending two blank lines separates this session's rows from earlier ones in the
			// same file.
			TextWriter writer = new StreamWriter(File.Open(Path.Combine(Application.dataPath, "mono_benchmark.txt"), FileMode.Append));
			writer.WriteLine();
			writer.WriteLine();
			writer.Close();
			
			// The loop has no exit, so _running stays true and the option menu stays hidden for as
			// long as the coroutine keeps running.
			while (true)
			{
				DateTime testStart = DateTime.Now;
				
				View.Application.StartChapter(episodeId, chapterId, null, startScene, null);
				while(View.Application.ApplicationState != ApplicationState.Ingame)
				{
					yield return null;
				}
				
				// Measures from the StartChapter call until the application state reaches Ingame,
				// before the five-second settle wait.
				TimeSpan testTime = DateTime.Now - testStart;
				Debug.Log(" **** LOAD COMPLETE **** ");
				yield return new WaitForSeconds(5.0f);
				
				// Converts bytes to megabytes; for example, 52428800 bytes gives 50.000 when
				// formatted.
				double startMonoUsed = Profiler.GetMonoUsedSize() / (1024.0 * 1024.0);
				double startMonoHeap = Profiler.GetMonoHeapSize() / (1024.0 * 1024.0);
				
				View.Application.StopGame(true, ApplicationState.MainMenu);
				while(View.Application.ApplicationState != ApplicationState.MainMenu)
				{
					yield return null;
				}
				
				
				yield return new WaitForSeconds(2.0f);
	            
				
				double memUsed = Profiler.GetMonoUsedSize() / (1024.0 * 1024.0);
				double memHeap = Profiler.GetMonoHeapSize() / (1024.0 * 1024.0);


				writer = new StreamWriter(File.Open(Path.Combine(Application.dataPath, "mono_benchmark.txt"), FileMode.Append));			
				// Row format: time, then start used/heap, then after-unload used/heap, then the
				// load time, with a tab after the time.
				writer.WriteLine(DateTime.Now + "	" + startMonoUsed.ToString("0.000") + " / " + startMonoHeap.ToString("0.000") + " -> " + memUsed.ToString("0.000") + " / " + memHeap.ToString("0.000") + " => " + testTime.ToString());
				writer.Close();
				_log = startMonoUsed.ToString("0.000") + " / " + startMonoHeap.ToString("0.000") + " -> " + memUsed.ToString("0.000") + " / " + memHeap.ToString("0.000") + "\n" + _log;
				
				DateTime now = DateTime.Now;
				// Builds a year-month-day-hour-minute-second stamp, padding each part to at least
				// two digits, so each cycle writes its own "_refcount.txt" file.
				string filename = now.Year.ToString("00") + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "-" + now.Hour.ToString("00") + "-" + now.Minute.ToString("00") + "-" + now.Second.ToString("00");
				filename += "_refcount.txt";
				
				filename = Path.Combine(Application.dataPath, filename);
						
				string str = ReferenceCounter.Report(true);
				
				str += ReportMonoBehaviours();
				
				Debug.Log(str);
				File.WriteAllText(filename, str );
			}
        }
		
		/// <summary>
		/// Counts live MonoBehaviours by their concrete type; for example, three instances of one
		/// script produce the line "TypeName -&gt; 3" under the "### SCRIPTS ###" heading.
		/// </summary>
		private string ReportMonoBehaviours()
		{
			
			
			Dictionary<Type, int> scripts = new Dictionary<Type, int>();
			foreach(MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)) as MonoBehaviour[])
			{
				if (!scripts.ContainsKey(mb.GetType()))
				{
					scripts.Add(mb.GetType(), 1);
				}
				else
				{
					scripts[mb.GetType()]++;
				}
			}
			
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("### SCRIPTS ###");
			foreach (KeyValuePair<Type, int> pair in scripts)
			{
				builder.AppendLine(pair.Key + " -> " + pair.Value);
			}
			builder.AppendLine();
			
			
			
			return builder.ToString();
		}

        public override void Update()
        {
            // Menu input is only handled before the loop starts.
            if (!_running)
            {
                _options.Update();
            }
        }

        public override void PrintContent()
        {
            if (!_running)
            {
                _options.PrintContent();
                return;
            }
            GUILayout.Label(_log);
        }
	}
}

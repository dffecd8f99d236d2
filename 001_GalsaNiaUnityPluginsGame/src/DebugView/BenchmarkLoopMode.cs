/*
 * Debug page that cycles through every scene of a chosen chapter as a benchmark. The constructor
 * lists one option per chapter; choosing one configures the scene manager and starts a coroutine.
 * It starts the chapter, then repeatedly waits, makes each character on screen speak a random
 * line, waits for all speech to end and switches to the next scene. A run counter and the active
 * flag, cleared by the STOP button, end the loop at its next check.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class BenchmarkLoopMode : DebugMode
	{
		private OptionsCollection _options;
		
		private bool _active;
		/// <summary>
		/// Bumped on each run; a coroutine whose captured id no longer matches stops, so starting a
		/// new run ends any older loop.
		/// </summary>
		private int _runId;
		private System.Diagnostics.Stopwatch _duration = new System.Diagnostics.Stopwatch();
		private string _infoString = "";
		
		public override string Name
		{
			get { return "Benchmark Loop"; }
		}
		
		public override string Description
		{
			get {
				TimeSpan t = _duration.Elapsed;
				// Shows elapsed run time as hh:mm:ss:mmm; TimeSpan.Hours leaves out whole days.
				return t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00") + ":" + t.Milliseconds.ToString("000") + "\nTime: " + Time.time + "\nTimeSinceLevelLoad:" + Time.timeSinceLevelLoad;
			}
		}
		
		public BenchmarkLoopMode(DebugView view)
			: base(view)
		{			
			_options = new OptionsCollection();
					
			foreach (EpisodeInfo episodeInfo in view.Application.ChapterLoader.Episodes)
			{				
				_options.AddHeader(episodeInfo.Id);
				foreach (ChapterInfo chapterInfo in episodeInfo.Chapters)
				{
					// Copied into locals inside the loop so each option's closure keeps its own
					// episode and chapter pair.
					string episodeId = episodeInfo.Id;
					string chapterId = chapterInfo.ChapterName;
					_options.AddOption(chapterInfo.ChapterName, () => RunLoop(episodeId, chapterId));
				}
			}
		}
		
		private void RunLoop(string episodeId, string chapterId)
		{
			SceneManager sceneManager = View.Application.SceneManager;
			sceneManager.SendLogicEnter = false;
			sceneManager.ShowBusyViewOnLoad = true;
			View.Application.RunAsync(RunLoopAsync(episodeId, chapterId));
		}
		
		private IEnumerator RunLoopAsync(string episodeId, string chapterId)
		{						
			_active = true;
			int runId = ++_runId;
	
			_duration.Reset();
			_duration.Start();
	
			string[] scenes = GetAvailableScenes(episodeId, chapterId);
			if (scenes.Length == 0)
			{
				_active = false;
				_duration.Stop();
				yield break;
			}
			
			// The chapter is started at its first scene.
			IEnumerator op = View.Application.StartChapterAsync(episodeId, chapterId, null, scenes[0], null);
			// Stepping the nested enumerator by hand and yielding its values makes this coroutine
			// wait until the chapter has started.
			while (op.MoveNext())
				yield return op.Current;
			
			SpokenTextAsset[] spokenTextAssets = PoolManager.Instance.GetPool<SpokenTextPool>().GetTypedAssets();
			
			int index = 0;
			while (_active && runId == _runId)
			{
				// The newest entry goes first in the log shown under the STOP button.
				_infoString = DateTime.Now + " " + scenes[index] + Environment.NewLine + _infoString;
				yield return new WaitForSeconds(3f);
				if (!_active || runId != _runId)
					yield break;
				
				foreach (SceneObjectBase obj in View.Application.SceneManager.GetAllObjects())
				{
					if (obj is SceneCharacter)
					{
						string charId = obj.Identifier.AssetId;
						SpokenTextAsset[] characterAssets = Array.FindAll(spokenTextAssets, s => s.Speaker.AssetId == charId);
						if (characterAssets.Length > 0)
						{
							SpokenTextAsset spokenText = characterAssets[UnityEngine.Random.Range(0, characterAssets.Length)];
							// Counts pending speeches; OnSpeechComplete decrements it, and the
							// wait below ends only when it is back at zero.
							numSpeeches++;
							View.Application.SoundManager.PlaySpokenText(spokenText, 0.5f, false, OnSpeechComplete);
						}
					}
				}
				
				// Wait for all talk to end.
				while (numSpeeches > 0)
					yield return null;
				
				yield return new WaitForSeconds(10f);
				
				++index;
				// Wraps around, e.g. with three scenes the order is 0, 1, 2, 0 and so on.
				if (index >= scenes.Length)
					index = 0;
				
				if (_active && runId == _runId)
				{
					op = StartScene(scenes[index]);
					while (op.MoveNext())
						yield return op.Current;
				}
			}
		}
		
		private int numSpeeches;
		
		private void OnSpeechComplete(ApplicationActionResult result)
		{
			--numSpeeches;
		}
		
		private IEnumerator StartScene(string scene)
		{
			SceneChangeRequest request = SceneChangeFactory.BuildBenchmarkSceneChange(scene);
			IEnumerator op = View.Application.SceneManager.ChangeSceneAsync(request);
			while (op.MoveNext())
				yield return op.Current;
		}
		
		public override void Update()
		{
			// The option list takes input only while no run is active.
			if (!_active)
				_options.Update();
		}

		public override void PrintContent()
		{
			if (!_active)
			{
				_options.PrintContent();
				return;
			}
			
			if (GUILayout.Button("STOP"))
			{
				_active = false;
				_duration.Stop();
			}
			
			GUILayout.Label(_infoString);
		}
		
		private string[] GetAvailableScenes(string episode, string chapter)
		{
			// find all scenes
			string root = PathUtil.GetLogicChapterPath(episode, chapter);
			string scenesXml = Path.Combine(root, "scenes.xml");
			if (File.Exists(scenesXml))
			{				
				XmlDocument document = new XmlDocument();
				// With no resolver, external references in the file are not fetched.
				document.XmlResolver = null;
				using (FileStream stream = File.OpenRead(scenesXml))
				{
					document.Load(stream);
					stream.Close();
				}
				
				List<string> nodes = new List<string>();
				foreach (XmlElement asset in document.SelectNodes("assetpool/asset"))
					nodes.Add(asset.GetAttribute("id"));
				
				// Sorting fixes the visit order; a missing scenes.xml gives an empty array, which
				// ends the run at once.
				nodes.Sort();
				nodes.Remove("scenes_start"); // this is the dummy scene that we don't want to switch to.
				
				return nodes.ToArray();
			}
			return new string[0];
		}
	}
}

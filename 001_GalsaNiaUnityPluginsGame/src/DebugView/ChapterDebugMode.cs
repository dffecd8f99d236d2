/*
 * Drives a three-level debug menu for jumping to an episode, a chapter and, optionally, a specific
 * scene. Reset lists the episodes. SelectEpisode replaces that list with the episode's chapters.
 * SelectChapter either starts the chapter at once or lists its scenes, which it reads from
 * scenes.xml. The chosen episode and chapter are kept in fields that StartGame reads, so StartGame
 * only runs once both are set. Every completed scene change rebuilds the episode list, and the
 * menu is neither updated nor drawn while the application or scene manager is loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class ChapterDebugMode : DebugMode
	{
		private OptionsCollection _options;
		/// <summary>
		/// Set by SelectEpisode and SelectChapter and read by StartGame and GetAvailableScenes;
		/// cleared whenever the menu goes back to the episode list.
		/// </summary>
		private EpisodeInfo _selectedEpisode;
		private ChapterInfo _selectedChapter;

		public override string Name
		{
			get { return "Chapter"; }
		}

		public override string Description
		{
			get { return ""; }
		}

		public ChapterDebugMode(DebugView view)
			: base(view)
		{
			_options = new OptionsCollection();
			Reset();
		}

		public override void OnSceneChanged(SceneChangeRequest request)
		{
			base.OnSceneChanged(request);
			Reset();
		}

		private void Reset()
		{
			_selectedEpisode = null;
			_selectedChapter = null;

			_options.Clear();
			// Every menu level repeats this entry, so the current chapter can be finished from any
			// point in the menu.
			_options.AddOption("Next Chapter", () => View.Application.ChapterComplete());

			_options.AddHeader("Select Episode");
			var episodes = View.Application.ChapterLoader.Episodes;
			if (episodes != null)
			{
				foreach (var episode in episodes)
				{
					// Copies into a local so each lambda captures its own episode rather than the
					// single loop variable that older C# compilers share across a foreach.
					var episodeLocal = episode;
					_options.AddOption(episode.Id, () => SelectEpisode(episodeLocal));
				}
			}
		}

		private void SelectEpisode(EpisodeInfo episode)
		{
			_selectedEpisode = episode;
			_options.Clear();
			_options.AddOption("Next Chapter", () => View.Application.ChapterComplete());

			_options.AddHeader("Select Chapter");
			foreach (var chapter in episode.Chapters)
			{
				var chapterLocal = chapter;
				_options.AddOption(chapter.ChapterName, () => SelectChapter(chapterLocal));
			}
			_options.AddOption("Cancel", () => Reset());
		}

		private void SelectChapter(ChapterInfo chapter)
		{
			_selectedChapter = chapter;
			// Below AdvancedDebug, or while the episode is still installing, there is no scene
			// list and the chapter starts straight at its start scene.
			if (View.Application.GetDebugLevel() < DebugLevel.AdvancedDebug || _selectedEpisode.Status == EpisodeStatus.Installing)
			{
				StartGame(chapter.StartScene, true);
				return;
			}

			_options.Clear();
			_options.AddOption("Next Chapter", () => View.Application.ChapterComplete());

			_options.AddHeader("Select Scene");
			_options.AddOption("Start Scene", () => StartGame(chapter.StartScene, true));

			var scenes = GetAvailableScenes(_selectedEpisode.Id, _selectedChapter.ChapterName);
			foreach (var sceneId in scenes)
			{
				string sceneLocal = sceneId;
				// A scene picked from the list starts with SendLogicEnter off; only the chapter's
				// start scene gets it switched on.
				_options.AddOption(sceneId, () => StartGame(sceneLocal, false));
			}
			_options.AddOption("Cancel", () => Reset());
		}

		private void StartGame(string scene, bool startScene)
		{
			View.Application.SceneManager.SendLogicEnter = startScene;
			View.Application.StartChapter(_selectedEpisode.Id, _selectedChapter.ChapterName, null, scene, null);
		}

		private string[] GetAvailableScenes(string episode, string chapter)
		{
			var path = PathUtil.GetLogicChapterPath(episode, chapter);
			var chapterDesc = Path.Combine(path, "scenes.xml");
			if (File.Exists(chapterDesc))
			{
				var chapterDocument = new XmlDocument();
				// Clearing the resolver stops the XML loader from fetching external DTDs or
				// entities.
				chapterDocument.XmlResolver = null;
				using (var stream = File.OpenRead(chapterDesc))
				{
					chapterDocument.Load(stream);
					stream.Close();
				}

				var result = new List<string>();
				// Each asset element's id attribute becomes one menu entry, and the ids are sorted
				// before display. A missing file yields an empty array, which leaves only Start
				// Scene and Cancel.
				var nodes = chapterDocument.SelectNodes("assetpool/asset");
				foreach (XmlElement asset in nodes)
				{
					result.Add(asset.GetAttribute("id"));
				}
				result.Sort();
				return result.ToArray();
			}

			return new string[0];
		}

		public override void Update()
		{
			if (MayChangeChapter())
			{
				_options.Update();
			}
		}

		public override void PrintContent()
		{
			GUILayout.Label("Episode:\n" + View.Application.GetCurrentEpisodeName());
			GUILayout.Label("Chapter:\n" + View.Application.GetCurrentChapterName());

			GUILayout.Label(" ");
			if (MayChangeChapter())
			{
				_options.PrintContent();
			}
		}

		/// <summary>
		/// Returns false when there is no application, the application is loading, or the scene
		/// manager is mid-load, so menu actions can't start a chapter during a load.
		/// </summary>
		private bool MayChangeChapter()
		{
			if (View.Application == null)
			{
				return false;
			}

			if (View.Application.ApplicationState == ApplicationState.Loading)
			{
				return false;
			}

			if (View.Application.SceneManager.IsLoading)
			{
				return false;
			}

			return true;
		}
	}
}

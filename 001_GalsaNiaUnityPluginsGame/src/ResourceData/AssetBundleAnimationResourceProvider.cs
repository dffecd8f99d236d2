/*
 * Loads animation clips from asset bundle files on disk and caches the bundles per chapter and
 * location for the current episode. The provider lowercases the chapter and location and asks the
 * collection for a bundle. The collection loads "<location>.data" from the episode's chapter
 * animation folder on first request and then serves it from the cache. Setting an episode first
 * unloads every cached bundle. The async method runs synchronously and calls its callback before
 * it returns. AnimationLoader's methods have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;


namespace GalsaNia.UnityPlugins.Game.ResourceData
{
	public class AnimationAssetBundleCollection
	{
		/// <summary>
		/// The outer key is the chapter and the inner key is the location; both arrive lowercased
		/// from the provider.
		/// </summary>
		private Dictionary<string, Dictionary<string, AssetBundle>> _bundles;

		private string _episode;
		
		public AnimationAssetBundleCollection ()
		{
			this._bundles = new Dictionary<string, Dictionary<string, AssetBundle>>();
		}
		
		public void SetEpisode(string episode)
		{
			UnloadAll();
			this._episode = episode;
		}

		/// <summary>
		/// Returns true only when it newly loads and caches a bundle. It returns false both for an
		/// already cached pair and for a missing file, which is why GetBundle checks HasBundle
		/// before calling it.
		/// </summary>
		public bool Load(string chapter, string location)
		{
			if (!this._bundles.ContainsKey(chapter))
			{
				// The chapter entry is created even when the file turns out to be missing, so
				// HasBundle has to check both levels.
				this._bundles.Add(chapter, new Dictionary<string, AssetBundle>());
			}

			if (!this._bundles[chapter].ContainsKey(location))
			{
				AssetBundle bundle = LoadBundle(_episode, chapter ,location);
				if (bundle != null)
				{
					this._bundles[chapter].Add(location, bundle);
					return true;
				}
			}

			return false;
		}

		private AssetBundle LoadBundle(string episode, string chapter, string location)
		{
			string basedir = PathUtil.GetChapterAnimationPath(episode, chapter);
			string path = Path.Combine(basedir, location + ".data");

			Debug.Log ("try load bundle: " + path);

			if (File.Exists (path)) {
				AssetBundle bundle = AssetBundle.CreateFromFile (path);
				if (bundle != null) {
					// The file path becomes the bundle's name, and UnloadAll uses that name as the
					// key when it removes the reference from ReferenceCounter.
					bundle.name = path;
				}
				return bundle;
			}
			return null;
			
		}
		
		public AssetBundle GetBundle(string chapter, string location)
		{
			if (!this.HasBundle(chapter, location))
			{
				if (!this.Load(chapter, location))
				{
					Debug.LogError("Error loading Animation Bundle '" + _episode + "/" + chapter +  "/" + location + "'!");
					return null;
				}
			}
			return this._bundles[chapter][location];
		}
		
		private bool HasBundle(string chapter, string location)
		{
			if (!this._bundles.ContainsKey(chapter))
			{
				return false;
			}
			if (!this._bundles[chapter].ContainsKey(location))
			{
				return false;
			}
			return true;
		}
		
		public void UnloadAll()
		{
			foreach (var bundles in this._bundles.Values)
			{
				foreach (var bundle in bundles.Values)
				{
					ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
					// Unload(true) also destroys objects already loaded from the bundle, so clips
					// handed out earlier stop being valid.
					bundle.Unload(true);
				}
			}
			this._bundles.Clear();
		}
	}


	public class AnimationLoader
	{
		public void SetEpisode(string episode)
		{
		}

		public void SetChapter(string chapter)
		{
		}

		public void SetScene(string sceneId)
		{
		}
	}

	public class AssetBundleAnimationResourceProvider : IAnimationResourceProvider
	{
		private AnimationAssetBundleCollection _bundles;
		
		public AssetBundleAnimationResourceProvider()
		{
			this._bundles = new AnimationAssetBundleCollection();
		}
		
		public void SetEpisode(string episode)
		{
			this._bundles.SetEpisode(episode);
		}

		public void UnloadAll()
		{
			this._bundles.UnloadAll();
		}
		
		public AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info)
		{
			AssetBundle bundle = this._bundles.GetBundle(
				info.chapter.ToLower(),
				info.location.ToLower());

			if (bundle != null)
			{
				// Assets are named character and animation joined by '#'. For example, character
				// "a" with animation "walk" loads the asset "a#walk".
				return bundle.Load(info.character + "#" + animationName, typeof(AnimationClip)) as AnimationClip;
			}
			return null;
		}
		
		/// <summary>
		/// The callback only runs when a clip is found. A false return means the callback was never
		/// called.
		/// </summary>
		public bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, System.Action<AnimationClip> onLoaded)
		{
			AnimationClip clip = this.LoadAnimation(animationName, info);
			if (clip != null)
			{
				onLoaded(clip);
				return true;
			}
			return false;
		}
		
	}
}

/*
 * Loads speech audio packs. The constructor loads every *.data file at the top level of the given
 * directory through LoadBundle, then reads the leafIds table that maps spoken text ids to leaf
 * ids. Lookups go from text id to leaf id to AudioClip, either loaded at once by GetSpeach or as
 * an async request by GetSpeech.
 */
using System.Collections.Generic;
using UnityEngine;
using TextAsset = UnityEngine.TextAsset;
using GalsaNia.Game.Core.Assets;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using System;

namespace GalsaNia.UnityPlugins.Game.ResourceData {
	public class SpeachData : AbstractAssetBundlePack {
		
		private Dictionary<string, string> leafIds;
		private List<string> leafs;

		private System.Random random = new System.Random();

		public SpeachData(String path) {
			Debug.Log("Load Speech from: " + path);

			if (Directory.Exists(path)) {
				DirectoryInfo dir = new DirectoryInfo(path);
				FileInfo[] bundleFiles = dir.GetFiles("*.data", SearchOption.TopDirectoryOnly);

				foreach (FileInfo bf in bundleFiles) {
					LoadBundle(bf.FullName);
					Debug.Log("loaded bundle: " + bf.FullName);
				}

				LoadLeafIds();
				Debug.Log("speech loaded!");
			} else {
				// When the directory is missing LoadLeafIds never runs, so leafIds stays null and
				// the text-based lookups return null.
				Debug.Log("speech load failed!");
			}
		}

		protected void LoadLeafIds() {
			this.leafIds = new Dictionary<string, string>();
			this.leafs = new List<string>();

			TextAsset ids = Bundle.GetResource<TextAsset>("leafIds");

			if (ids != null) {
				// Semicolon-separated with no header row.
				CsvReader reader = new CsvReader(new StreamReader(new MemoryStream(ids.bytes)),
					false, ';');
				foreach (var values in reader) {
					// Only rows with exactly two fields enter the map; the second field of each
					// row read is also appended to leafs.
					if (values.Length == 2) {
						leafIds.Add(values[0], values[1]);
					}
					this.leafs.Add(values[1]);
				}
			}

			Debug.Log("loaded " + leafIds.Count + " leafIds");
		}

		public AudioClip GetSpeach(SpokenTextAsset text) {
			if (this.leafIds == null)
				return null;

			String res;
			// Returns null when no bundle is loaded or the text has no leaf id entry.
			if (this.Bundle != null && leafIds.TryGetValue(text.Id, out res)) {
				return this.Bundle.GetResource<AudioClip>(res);
			} else {
				return null;
			}
		}

		public string GetLeafId(SpokenTextAsset text) {
			if (this.leafIds == null)
				return null;

			String res;
			if (this.Bundle != null && leafIds.TryGetValue(text.Id, out res)) {
				return res;
			} else {
				return null;
			}
		}


		public AssetBundleRequest GetSpeech(SpokenTextAsset text) {
			if (this.leafIds == null)
				return null;

			String res;
			if (this.Bundle != null && leafIds.TryGetValue(text.Id, out res)) {
				return this.Bundle.GetResourceAsync<AudioClip>(res);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Takes a leaf id directly and bypasses the leafIds table.
		/// </summary>
		public AssetBundleRequest GetSpeech(string leafId) {
			return this.Bundle.GetResourceAsync<AudioClip>(leafId);
		}

		/// <summary>
		/// Movie audio is looked up by its own resource id rather than through the leaf table.
		/// </summary>
		public AudioClip GetMovieAudio(string id) {
			if (this.Bundle != null) {
				return this.Bundle.GetResource<AudioClip>(id);
			}
			return null;
		}
	}
}

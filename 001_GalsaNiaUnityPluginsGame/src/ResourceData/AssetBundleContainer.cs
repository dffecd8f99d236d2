/*
 * Maps resource ids to the asset bundles that hold them. Each added bundle must have a TextAsset
 * main asset listing one id per line. The index's own name and each listed id point to that
 * bundle, and GetResource or GetResourceAsync load by id from it. Unload releases every bundle
 * along with its loaded objects.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.Game.Core.Util;
using System;

namespace GalsaNia.UnityPlugins.Game.ResourceData {
	public class AssetBundleContainer {
		
		private List<AssetBundle> bundles;
		private Dictionary<string, AssetBundle> resources;

		public AssetBundleContainer() {
			this.bundles = new List<AssetBundle>();
			this.resources = new Dictionary<string, AssetBundle>();
		}

		public void AddBundle(AssetBundle bundle) {
			TextAsset index = bundle.mainAsset as TextAsset;

			if (index != null) {
				bundles.Add(bundle);
				// this is the indexfile
				System.IO.TextReader reader = new System.IO.StringReader(index.text);

				// The index name is registered as well, so the index itself can be fetched like
				// any resource; Dictionary.Add throws if two bundles share an index name.
				resources.Add(index.name, bundle);

				String line = reader.ReadLine();
				while (line != null) {
					if (line == "leafids") {
						Debug.Log("found leafids in bundle: " + bundle.name);
					}

					// An id may belong to only one bundle in the whole container. A repeat,
					// including a second blank line, throws after the earlier lines are already
					// registered.
					if (!resources.ContainsKey(line)) {
						resources.Add(line, bundle);
					} else {
						throw new Exception("duplicated resource def");
					}
					
					line = reader.ReadLine();
				}
			} else {
				throw new Exception("Asset Bundle missing Index");
			}
		}


		public void Unload() {
			for (int i = 0; i < this.bundles.Count; i++) {
				// Each bundle's reference count is dropped by name before Unload(true) also frees
				// objects loaded from it; afterwards both maps are null and the container cannot
				// serve lookups.
				ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundles[i].name);
				this.bundles[i].Unload(true);
			}
			this.bundles = null;
			this.resources = null;
		}

		public T GetResource<T>(string id) where T : UnityEngine.Object {
			AssetBundle bundle;
			// Unknown ids return null silently; a known id whose load fails is logged and also
			// returns null.
			if (resources.TryGetValue(id, out bundle)) {
				T obj = bundle.Load(id, typeof(T)) as T;
				if (obj == null) {
					Debug.Log("unable to load resource from pack: " + id);
				}
				return obj;
			} else {
				return null;
			}
		}

		internal AssetBundleRequest GetResourceAsync<T>(string id) where T : UnityEngine.Object {
			AssetBundle bundle;
			if (resources.TryGetValue(id, out bundle)) {
				AssetBundleRequest request = bundle.LoadAsync(id, typeof(T));

				if (request == null) {
					Debug.Log("unable to load resource from pack: " + id);
				}
				return request;
			} else {
				return null;
			}
		}
	}
}

/*
 * Loads every *.scene asset bundle from the streaming assets folder, unloads them again and jumps
 * to one fixed scene. Each action can be triggered by a joystick button in Update or by an
 * on-screen button in OnGUI. Loaded bundles go into a static list that LoadBundles fills, OnGUI
 * counts and UnloadBundles empties.
 */
using System.IO;
using GalsaNia.Game.Core.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game
{

	[AddComponentMenu("Mosswood/Loader")]
	public class AssetBundleLoader : MonoBehaviour
	{

		/// <summary>
		/// Static, so the list is shared by every loader instance and outlives any one of them;
		/// each entry's name is its file's full path.
		/// </summary>
		private static System.Collections.Generic.List<AssetBundle> bundles = new System.Collections.Generic.List<AssetBundle>();
		
		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
				LoadBundles();
			}
			if (Input.GetKeyDown(KeyCode.JoystickButton1)) {
				UnloadBundles();
			}
			if (Input.GetKeyDown(KeyCode.Joystick1Button2)) {
				GoToScene();
			}
		}

		public void OnGUI()
		{
			GUILayout.BeginVertical();
			if (GUILayout.Button("Load [A]")) {
				LoadBundles();
			}
			if (GUILayout.Button("Unload [B]")) {
				UnloadBundles();
			}
			if (GUILayout.Button("GoToScene [X]")) {
				GoToScene();
			}
			GUILayout.Label(" -- ");
			GUILayout.Label("Loaded Assetbundles: " + bundles.Count);
			GUILayout.Label("Available Scenes: " + Application.levelCount);
			GUILayout.Label("Stream Path: " + Application.streamingAssetsPath);
			GUILayout.EndVertical();
		}

		private void LoadBundles()
		{
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			var streamDir = new DirectoryInfo(Application.streamingAssetsPath);
			int num = 0;
			foreach (FileInfo f in streamDir.GetFiles("*.scene", SearchOption.TopDirectoryOnly)) {
				
				// When CreateFromFile returns null the file is skipped, but num still counts it,
				// so the logged count can exceed bundles.Count.
				var bundle = AssetBundle.CreateFromFile(f.FullName);
				
				if (bundle != null) {
					bundle.name = f.FullName;
					bundles.Add(bundle);
				}
				
				num++;
			}

			sw.Stop();
			Debug.Log("loaded " + num + " bundles in  " + sw.ElapsedMilliseconds + " ms");
		}

		private void UnloadBundles()
		{
			foreach (AssetBundle bundle in bundles) {
				// The full path stored as the bundle name in LoadBundles is the key here;
				// Unload(true) also destroys objects loaded from the bundle.
				ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
				bundle.Unload(true);
			}
			// Cleared only after the loop, since removing entries inside the foreach would
			// invalidate the enumerator.
			bundles.Clear();
		}
		
		private void GoToScene()
		{
			Application.LoadLevel("scenes_a07_hinterdeck");
		}

	}

}

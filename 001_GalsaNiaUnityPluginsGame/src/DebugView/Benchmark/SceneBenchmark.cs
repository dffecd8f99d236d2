/*
 * Loads a scene through the application's scene manager and measures it: load time, screenshots
 * with a frame rate for each camera shot and quality level, optional memory dumps or CSV rows,
 * per-mesh vertex and submesh counts with material status, and Mono memory sizes.
 * RunSceneBenchmark is the entry coroutine. It drives BenchmarkQualities for the capture pass and
 * CountPolygons, which walks meshes through CountPolygonsOfObject, ListMaterials and AddMaterial.
 * While a run is in progress, HandleLog is the registered log callback and sorts messages into the
 * error and warning lists. Results stay in fields that callers read afterwards through the public
 * properties.
 */
#define BENCHMARK_MODE

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.SceneChange;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager;
using GalsaNia.UnityPlugins.Game.Savegame;
using System.Security.Cryptography;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	/// <summary>
	/// Benchmarking engine.
	/// </summary>
    public class SceneBenchmark
    {
		/// <summary>
		/// Filled by HandleLog with error and exception messages while a run is active, and cleared
		/// at the start of each run; Errors hands out this same list instance.
		/// </summary>
		private List<string> _errorList = new List<string>();
		/// <summary>
		/// Gets the error list.
		/// </summary>
		/// <value>The errors.</value>
		public List<string> Errors
		{
			get { return _errorList; }
		}

		/// <summary>
		/// Filled by HandleLog with warning messages; cleared at the start of each run like the
		/// error list.
		/// </summary>
		private List<string> _warningList = new List<string>();
		/// <summary>
		/// Gets the warning list.
		/// </summary>
		/// <value>The warnings.</value>
		public List<string> Warnings
		{
			get { return _warningList; }
		}

		/// <summary>
		/// One entry is added for each capture in BenchmarkQualities; it is not cleared when a run
		/// starts, so entries from earlier runs remain.
		/// </summary>
		private List<ScreenshotMetadata> _screenshots = new List<ScreenshotMetadata>();

		private MemoryData _data = new MemoryData();

		/// <summary>
		/// Gets the mesh data.
		/// </summary>
		/// <value>The meshes.</value>
		public List<MeshMetadata> Meshes
		{
			get { return _meshes; }
		} 
		
		private List<RendererMetadata> _renderers = new List<RendererMetadata>();

		/// <summary>
		/// Null until CountPolygons runs, which replaces it with a new list each time.
		/// </summary>
		private List<MeshMetadata> _meshes;

		/// <summary>
		/// Lookup keyed by material name; AddMaterial returns the entry stored here when the name
		/// is already a key.
		/// </summary>
		private Dictionary<string, MaterialMetadata> _materials = new Dictionary<string, MaterialMetadata>();

		private string _sceneName;
		/// <summary>
		/// Gets the name of the scene.
		/// </summary>
		/// <value>The name of the scene.</value>
		public string SceneName
		{
			get { return _sceneName; }
		}
	
		internal MemoryData MemoryData
		{
			get { return _data; }
		}
		/// <summary>
		/// Gets the renderers.
		/// </summary>
		/// <value>The renderers.</value>
		public List<RendererMetadata> Renderers
		{
			get { return _renderers; }
		}


		/// <summary>
		/// Gets the screenshots.
		/// </summary>
		/// <value>The screenshots.</value>
		public List<ScreenshotMetadata> Screenshots
		{
			get 
			{
				return _screenshots;
			}
		}

		private TimeSpan _loadingTime = new TimeSpan();
		/// <summary>
		/// The time data.
		/// </summary>

		public TimeSpan LoadingTime
		{
			get { return _loadingTime; }
		}

		private long _monoUsedSize = 0;
		/// <summary>
		/// Gets the Mono used size
		/// </summary>
		/// <value>The size of the used mono.</value>
		public long MonoUsedSize
		{
			get { return _monoUsedSize; }
		}

		private long _monoHeapSize = 0;
		/// <summary>
		/// Gets the Mono heap size.
		/// </summary>
		/// <value>The size of the mono heap.</value>
		public long MonoHeapSize
		{
			get { return _monoHeapSize; }
		}

		/// <summary>
		/// Runs a scene benchmark
		/// </summary>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="view">View.</param>
		/// <param name="path">Path.</param>
		/// <param name="settings">Benchmark settings</param>
        internal IEnumerator RunSceneBenchmark(string sceneName, DebugView view, string path, BenchmarkSettings settings)
        {
            Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
            this._sceneName = sceneName;
            _errorList.Clear();
            _warningList.Clear();

            //Load Scene
            SceneChangeRequest request = SceneChangeFactory.BuildBenchmarkSceneChange(sceneName);
            // The scene change enumerator is stepped by hand and each value it yields is passed
            // on, so the load runs inside this coroutine's frames and finishes before the load
            // time is read.
            IEnumerator process = view.Application.SceneManager.ChangeSceneAsync(request);
            while (process.MoveNext())
            {
                yield return process.Current;
            }

            //Write Load Time
            _loadingTime = view.Application.SceneManager.LastLoadTime.Elapsed;

            string currentPath = path;
            // With CreateNewDirectory, output goes into a subfolder named after the scene: path
            // "out" and scene "Forest" give "out/Forest", created if missing.
            if (settings.CreateNewDirectory)
            {
                currentPath = Path.Combine(path, sceneName);
                if (!Directory.Exists(currentPath))
                {
                    Directory.CreateDirectory(currentPath);
                }
            }
            
            //Write Screenshots
            ShotIdentifier[] allIdentifiers = UnityEngine.Object.FindObjectsOfType<ShotIdentifier>();
            // Three cases: shots exist and ChangeShots is set, so every shot is switched to and
            // captured; shots exist without ChangeShots, so only the current view is captured
            // under the label "default"; or no shots exist and the label is "No Shot Defined".
            if (allIdentifiers.Length > 0)
            {
				if (settings.ChangeShots)
                {
					foreach (ShotIdentifier id in UnityEngine.Object.FindObjectsOfType<ShotIdentifier>())
                    {
						view.Application.CameraManager.SwitchShot(id.shotName, false);
						yield return view.Application.RunAsync(this.BenchmarkQualities(view, id.shotName, currentPath, settings));
                    }
                }
				else
                {
                    yield return view.Application.RunAsync(this.BenchmarkQualities(view, "default", currentPath, settings));
                }
            }
            else
            {
                //write a screenshot without any shot id
                yield return view.Application.RunAsync(this.BenchmarkQualities(view, "No Shot Defined", currentPath, settings));
            }

            yield return null;

            // The memory data is reset before it is dumped or collected, so only this scene's data
            // is written.
            _data.Clear();

            if (settings.DumpMemoryData)
            {
                _data.DumpData(sceneName, currentPath);
            }

            if (settings.CreateCsv)
            {
				// CollectSceneData is only called when DumpData was skipped, so the CSV export
				// still has data to write.
				if (!settings.DumpMemoryData)
				{
					_data.CollectSceneData();
				}

				_data.DumpDataCsv(sceneName, view.Application.SceneManager.LastLoadTime.Elapsed.ToString(), settings.CsvTargetFile);
            }

            yield return null;

            //Write Mesh Count
			if (settings.CountPolys)
			{
				CountPolygons(view);
			}

            // Mono sizes are sampled after the captures and counts, so they reflect the scene
            // after all benchmark work has run.
            _monoUsedSize = Profiler.GetMonoUsedSize();
            _monoHeapSize = Profiler.GetMonoHeapSize();

            Application.RegisterLogCallback(null);
            yield break;
        }
        
        /// <summary>
        /// Goes through every QualityLevel value, applies it when SetQuality is set, and records
        /// one ScreenshotMetadata per level. Without SetQuality, the break at the end stops after
        /// the first pass, so the current quality is captured once but labelled with the first enum
        /// value's name.
        /// </summary>
        private IEnumerator BenchmarkQualities(DebugView view, string shotName, string screenshotPath, BenchmarkSettings settings)
        {
            //write screenshot
            foreach (QualityLevel qualityType in Enum.GetValues(typeof(QualityLevel)))
            {
                if (settings.SetQuality)
                {
                    view.Application.Config.Data.Quality = qualityType;
                    view.Application.Config.ApplyChanges(true);
                }

                // Two frames pass after the quality change so the new settings are in effect
                // before the capture.
                yield return null;
                yield return null;

                //Prepare meta data
                ScreenshotMetadata data = new ScreenshotMetadata();
                // For example, shot "Intro" at 1920x1080 gives "Intro_1920x1080_" followed by the
                // quality level's name and ".png".
                data.FileName = shotName + "_" + Screen.width + "x" + Screen.height + "_" + qualityType.ToString() + ".png";
                data.FilePath = Path.Combine(screenshotPath, data.FileName);
                data.Width = Screen.width;
                data.Height = Screen.height;
                data.ShotName = shotName;
                data.QualityLevel = qualityType;

                //Capture screenshot
                if (settings.CreateScreenshots)
                {
                    // A super-size of 1 captures at the native screen resolution; Unity writes the
                    // file at the end of the frame, which is why a frame is yielded next.
                    Application.CaptureScreenshot(data.FilePath, 1);
                }
                yield return null;

				//Add to screenshots
				_screenshots.Add(data);
                
                // Turning off vsync keeps the frame rate from being capped at the display refresh
                // rate. The three-second wait gives view.LastFps time to reflect the current
                // settings.
                QualitySettings.vSyncCount = 0;
                yield return null;
                yield return new WaitForSeconds(3.0f);
                data.FPS = view.LastFps;

                if (!settings.SetQuality)
                {
                    break;
                }
                
            }
        }


        /// <summary>
        /// Counts meshes from both MeshFilters and SkinnedMeshRenderers. It adds one entry per mesh
        /// plus a "Total" entry that sums vertices and submeshes, then sorts the list using
        /// MeshMetadata's own comparison, so the position of "Total" depends on it.
        /// </summary>
        private void CountPolygons(DebugView view)
        {
            Transform root = view.Application.ApplicationScript.transform.root;

            _meshes = new List<MeshMetadata>();
            MeshMetadata totalData = new MeshMetadata();
            totalData.ObjectName = "Total";
            MeshFilter[] filters = UnityEngine.Object.FindObjectsOfType<MeshFilter>() as MeshFilter[];
            foreach (MeshFilter filter in filters)
            {
                CountPolygonsOfObject(filter.sharedMesh, filter.gameObject, _meshes, totalData);
            }
			
			SkinnedMeshRenderer[] skinnedFilters = UnityEngine.Object.FindObjectsOfType<SkinnedMeshRenderer>() as SkinnedMeshRenderer[];
			foreach(SkinnedMeshRenderer skinnedRenderer in skinnedFilters)
			{
				CountPolygonsOfObject(skinnedRenderer.sharedMesh, skinnedRenderer.gameObject, _meshes, totalData);
			}

			
            _meshes.Add(totalData);
			_meshes.Sort();
        }

        /// <summary>
        /// Sets a status on the passed MeshMetadata: NO_RENDERER, NO_MATERIAL (also logged as a
        /// warning, which HandleLog records), MULTIPLE_MATERIALS or SINGLE_MATERIAL. The
        /// RendererMetadata is attached before any check, so early returns still leave a status
        /// behind.
        /// </summary>
        private void ListMaterials(GameObject gameObject, MeshMetadata totalData)
        {
            RendererMetadata data = new RendererMetadata();
            totalData.RendererMetadata = data;
            if (gameObject.renderer == null)
            {
                data.Status = RendererMetadata.RendererStatus.NO_RENDERER;
                return;
            }
            Material[] materials = gameObject.renderer.sharedMaterials;
            if (materials.Length == 0)
            {
                data.Status = RendererMetadata.RendererStatus.NO_MATERIAL;
                Debug.LogWarning(gameObject.name + " has no material assigned.");
                return;
            }
            if (materials.Length > 1)
            {
                data.Status = RendererMetadata.RendererStatus.MULTIPLE_MATERIALS;
            }
            else
            {
                data.Status = RendererMetadata.RendererStatus.SINGLE_MATERIAL;
            }
            foreach (Material mat in materials)
            {
                // A null slot in the material array makes AddMaterial return null, and that null
                // is passed on as the reference.
                data.AddMaterialReference(AddMaterial(mat));
            }
        }

        /// <summary>
        /// Returns null for a null material. Otherwise it returns the entry stored under the
        /// material's name, or a new entry carrying that name.
        /// </summary>
        public MaterialMetadata AddMaterial(Material material)
        {
            if (material == null)
            {
                return null;
            }
            MaterialMetadata metadata;
            if (_materials.ContainsKey(material.name))
            {
                metadata = _materials[material.name];
            }
            else
            {
                metadata = new MaterialMetadata();
                metadata.Name = material.name;
            }
            return metadata;
        }

        private void CountPolygonsOfObject(Mesh mesh, GameObject gameObject, List<MeshMetadata> meshes, MeshMetadata totalData)
        {
            // A missing mesh produces no entry and adds nothing to the totals.
            if (mesh == null)
            {
                return;
            }
            Int32 vert = 0;
            Int32 submesh = 0;
            MeshMetadata meshData = new MeshMetadata();
            meshData.MeshName = mesh.name;
            meshData.ObjectName = gameObject.name;

			// Each mesh adds to the running totals; for example, a mesh with 24 vertices and 2
			// submeshes adds 24 and 2 to the "Total" entry.
			meshData.Vertices = vert = mesh.vertexCount;
			totalData.Vertices += vert;
			meshData.Submeshes = submesh = mesh.subMeshCount;
			totalData.Submeshes += submesh;

            meshData.IsReadable = mesh.isReadable;
            ListMaterials(gameObject, meshData);
            meshes.Add(meshData);
        }

        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Only Exception and Error messages (as errors) and Warning messages are kept; every
            // other log type is dropped.
            switch (type)
            {
                case LogType.Exception:
                case LogType.Error:
                    _errorList.Add(logString);
                    break;

                case LogType.Warning:
                    _warningList.Add(logString);
                    break;
            }
        }
    }
}

/*
 * Runs a full benchmark as a Unity coroutine and holds the results. RunBenchmark stores the view
 * and settings, then starts AsyncRunBenchmark on the view. That coroutine prepares the output
 * directory and CSV header, copies SystemInfo into fields, configures the scene manager, and walks
 * each episode not in SkipList, waiting for each EpisodeBenchmark before appending it. At the end
 * it stamps the finish time, raises OnBenchmarkFinished and quits the application.
 * GetMaxPerformanceData later scans the resulting episode, chapter and scene tree for peak values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	
	/// <summary>
	/// Callback type for a finished run; it receives the BenchmarkData whose run just ended, so a
	/// handler can read its timestamps and results.
	/// </summary>
	public delegate void BenchmarkEventHandler(BenchmarkData data);

	public class BenchmarkData
	{
		/// <summary>
		/// Backing multicast delegate for OnBenchmarkFinished. It is null while no handler is
		/// attached, which AsyncRunBenchmark checks before invoking it.
		/// </summary>
		private BenchmarkEventHandler OnBenchmarkFinishedEventHandler;

		public event BenchmarkEventHandler OnBenchmarkFinished
		{
			// Subscribes without a lock: it builds a new list from a snapshot plus value and
			// publishes it with CompareExchange, retrying if another thread changed the field in
			// between, so concurrent adds are not lost.
			add
			{
				BenchmarkEventHandler benchmarkEventHandler;
				BenchmarkEventHandler eventHandler = this.OnBenchmarkFinishedEventHandler;
				do
				{
					benchmarkEventHandler = eventHandler;
					BenchmarkEventHandler benchmarkEventHandler1 = (BenchmarkEventHandler)Delegate.Combine(benchmarkEventHandler, value);
					// CompareExchange returns the value it found; when that is not the snapshot,
					// the loop repeats with the newer list.
					eventHandler = System.Threading.Interlocked.CompareExchange<BenchmarkEventHandler>(ref this.OnBenchmarkFinishedEventHandler, benchmarkEventHandler1, benchmarkEventHandler);
				}
				while ((object)eventHandler != (object)benchmarkEventHandler);
			}
			// Uses the same retry loop as add, but with Delegate.Remove; removing a handler that
			// was never added leaves the list as it was.
			remove
			{
				BenchmarkEventHandler benchmarkEventHandler;
				BenchmarkEventHandler eventHandler = this.OnBenchmarkFinishedEventHandler;
				do
				{
					benchmarkEventHandler = eventHandler;
					BenchmarkEventHandler benchmarkEventHandler1 = (BenchmarkEventHandler)Delegate.Remove(benchmarkEventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<BenchmarkEventHandler>(ref this.OnBenchmarkFinishedEventHandler, benchmarkEventHandler1, benchmarkEventHandler);
				}
				while ((object)eventHandler != (object)benchmarkEventHandler);
			}
		}
		/// <summary>
		/// Taken from DateTime.Now (local time) when the coroutine starts; default(DateTime) until
		/// then.
		/// </summary>
		private System.DateTime _timeStampStart;

		/// <summary>
		/// Set only after every episode has been walked, so it stays default while a run is in
		/// progress.
		/// </summary>
		private System.DateTime _timeStampEnd;

		/// <summary>
		/// Init creates the empty episode list, so EpisodeBenchmarks is non-null even before any
		/// run.
		/// </summary>
		public BenchmarkData()
		{
			Init();
		}

		/// <summary>
		/// Directory that results go under: TargetDirectory, or its "test" subfolder when
		/// CreateNewDirectory is set.
		/// </summary>
		public string Path
		{
			get
			{
				return _path;
			}
		}

		public BenchmarkSettings Settings
		{
			get
			{
				return _settings;
			}
		}

		public System.DateTime TimeStampStart
		{
			get
			{
				return _timeStampStart;
			}
		}

		public System.DateTime TimeStampEnd
		{
			get
			{
				return _timeStampEnd;
			}
		}

		/// <summary>
		/// Returns the live list that fills as episodes finish, not a copy of it.
		/// </summary>
		public List<EpisodeBenchmark> EpisodeBenchmarks
		{
			get
			{
				return _episodeBenchmarks;
			}
		}

		#region System Information

		/// <summary>
		/// Snapshot of UnityEngine.SystemInfo taken once per run, before any scene loads; every
		/// field keeps its default value until AsyncRunBenchmark reaches the Runtime Specs block.
		/// </summary>
		private string deviceModel;
		private string deviceName;
		private DeviceType deviceType;
		private string deviceUniqueIdentifier;
		private int graphicsDeviceID;
		private string graphicsDeviceName;
		private string graphicsDeviceVendor;
		private int    graphicsDeviceVendorID;
		private string graphicsDeviceVersion;
		private int    graphicsMemorySize;
		private int    graphicsPixelFillrate;
		private int    graphicsShaderLevel;
		private NPOTSupport npotSupport;
		private string operatingSystem;
		private int processorCount;
		private string processorType;
		private int supportedRenderTargetCount;
		private bool supports3DTextures;
		private bool supportsAccelerometer;
		private bool supportsComputeShaders;
		private bool supportsGyroscope;
		private bool supportsImageEffects;
		private bool supportsInstancing;
		private bool supportsLocationService;
		private bool supportsRenderTextures;
		private bool supportsRenderToCubemap;
		private bool supportsShadows;
		private bool supportsVibration;
		private int systemMemorySize;

		#region accessors
		public string DeviceModel
		{
			get
			{
				return this.deviceModel;
			}
		}

		public string DeviceName
		{
			get
			{
				return this.deviceName;
			}
		}

		public DeviceType DeviceType
		{
			get
			{
				return this.deviceType;
			}
		}

		public string DeviceUniqueIdentifier
		{
			get
			{
				return this.deviceUniqueIdentifier;
			}
		}

		public int GraphicsDeviceID
		{
			get
			{
				return this.graphicsDeviceID;
			}
		}

		public string GraphicsDeviceName
		{
			get
			{
				return this.graphicsDeviceName;
			}
		}

		public string GraphicsDeviceVendor
		{
			get
			{
				return this.graphicsDeviceVendor;
			}
		}

		public int GraphicsDeviceVendorID
		{
			get
			{
				return this.graphicsDeviceVendorID;
			}
		}

		public string GraphicsDeviceVersion
		{
			get
			{
				return this.graphicsDeviceVersion;
			}
		}

		public int GraphicsMemorySize
		{
			get
			{
				return this.graphicsMemorySize;
			}
		}

		public int GraphicsPixelFillrate
		{
			get
			{
				return this.graphicsPixelFillrate;
			}
		}

		public int GraphicsShaderLevel
		{
			get
			{
				return this.graphicsShaderLevel;
			}
		}

		public NPOTSupport NPOTSupport
		{
			get
			{
				return this.npotSupport;
			}
		}

		public string OperatingSystem
		{
			get
			{
				return this.operatingSystem;
			}
		}

		public int ProcessorCount
		{
			get
			{
				return this.processorCount;
			}
		}

		public string ProcessorType
		{
			get
			{
				return this.processorType;
			}
		}

		public int SupportedRenderTargetCount
		{
			get
			{
				return this.supportedRenderTargetCount;
			}
		}

		public bool Supports3DTextures
		{
			get
			{
				return this.supports3DTextures;
			}
		}

		public bool SupportsAccelerometer
		{
			get
			{
				return this.supportsAccelerometer;
			}
		}

		public bool SupportsComputeShaders
		{
			get
			{
				return this.supportsComputeShaders;
			}
		}

		public bool SupportsGyroscope
		{
			get
			{
				return this.supportsGyroscope;
			}
		}

		public bool SupportsImageEffects
		{
			get
			{
				return this.supportsImageEffects;
			}
		}

		public bool SupportsInstancing
		{
			get
			{
				return this.supportsInstancing;
			}
		}

		public bool SupportsLocationService
		{
			get
			{
				return this.supportsLocationService;
			}
		}

		public bool SupportsRenderTextures
		{
			get
			{
				return this.supportsRenderTextures;
			}
		}

		public bool SupportsRenderToCubemap
		{
			get
			{
				return this.supportsRenderToCubemap;
			}
		}

		public bool SupportsShadows
		{
			get
			{
				return this.supportsShadows;
			}
		}

		public bool SupportsVibration
		{
			get
			{
				return this.supportsVibration;
			}
		}

		public int SystemMemorySize
		{
			get
			{
				return this.systemMemorySize;
			}
		}
		#endregion

		#endregion

		private string _path;
		/// <summary>
		/// Hosts the coroutine and supplies the Application used to load episodes, chapters and
		/// scenes.
		/// </summary>
		private DebugView _view;
		private BenchmarkSettings _settings;

		private List<EpisodeBenchmark> _episodeBenchmarks;
		
		/// <summary>
		/// Replaces the episode list, so calling it again drops the results of an earlier run.
		/// </summary>
		public void Init()
		{
			_episodeBenchmarks = new List<EpisodeBenchmark>();
		}

		/// <summary>
		/// Returns once the coroutine yields for the first time; the rest runs on view, so view
		/// must stay active until the run ends. TargetDirectory and SkipList must be non-null, and
		/// CsvTargetFile must be set when CreateCsv is true.
		/// </summary>
		public void RunBenchmark(DebugView view, BenchmarkSettings settings)
		{
			_view = view;
			_settings = settings;
			_view.StartCoroutine(AsyncRunBenchmark());
		}

		private System.Collections.IEnumerator AsyncRunBenchmark()
		{
			_timeStampStart = System.DateTime.Now;
			Debug.Log("Starting Benchmark");
			_path = _settings.TargetDirectory;
			
			// The "test" subfolder is deleted recursively and recreated, so anything left there by
			// a previous run is lost.
			if (_settings.CreateNewDirectory)
			{
				_path = System.IO.Path.Combine(_path, "test");
				if (System.IO.Directory.Exists(_path)) System.IO.Directory.Delete(_path, true);
				System.IO.Directory.CreateDirectory(_path);
			}

			// Writes only the semicolon-separated header row and closes the file; File.CreateText
			// overwrites an existing file. Memory columns appear only in debug builds, one per
			// MemoryDataType name, so the column count depends on the build type and on that enum.
			if (_settings.CreateCsv)
			{
				System.IO.StreamWriter sw = System.IO.File.CreateText(_settings.CsvTargetFile);
				sw.Write("scene;");
				sw.Write("loadtime;");
				if (UnityEngine.Debug.isDebugBuild)
				{
					sw.Write("mono used;");
					sw.Write("mono total;");
					sw.Write("alloc;");
					sw.Write("unused;");
					sw.Write("reserved;");
					sw.Write("scene total (cnt);");
					sw.Write("scene total (MB);");
					foreach (string name in System.Enum.GetNames(typeof(MemoryDataType)))
					{
						sw.Write(name + " (MB); ");
					}
				}
				sw.WriteLine();
				sw.Close();
			}

			Uri baseUri = new Uri(_path);
			
			#region Runtime Specs
			this.deviceModel = SystemInfo.deviceModel;
			this.deviceName = SystemInfo.deviceName;
			this.deviceType = SystemInfo.deviceType;
			this.deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
			this.graphicsDeviceID = SystemInfo.graphicsDeviceID;
			this.graphicsDeviceName = SystemInfo.graphicsDeviceName;
			this.graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
			this.graphicsDeviceVendorID = SystemInfo.graphicsDeviceVendorID;
			this.graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
			this.graphicsMemorySize = SystemInfo.graphicsMemorySize;
			this.graphicsPixelFillrate = SystemInfo.graphicsPixelFillrate;
			this.graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
			this.npotSupport = SystemInfo.npotSupport;
			this.operatingSystem = SystemInfo.operatingSystem;
			this.processorCount = SystemInfo.processorCount;
			this.processorType = SystemInfo.processorType;
			this.supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount;
			this.supports3DTextures = SystemInfo.supports3DTextures;
			this.supportsAccelerometer = SystemInfo.supportsAccelerometer;
			this.supportsComputeShaders = SystemInfo.supportsComputeShaders;
			this.supportsGyroscope = SystemInfo.supportsGyroscope;
			this.supportsImageEffects = SystemInfo.supportsImageEffects;
			this.supportsInstancing = SystemInfo.supportsInstancing;
			this.supportsLocationService = SystemInfo.supportsLocationService;
			this.supportsRenderTextures = SystemInfo.supportsRenderTextures;
			this.supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap;
			this.supportsShadows = SystemInfo.supportsShadows;
			this.supportsVibration = SystemInfo.supportsVibration;
			this.systemMemorySize = SystemInfo.systemMemorySize;

			#endregion

			// These scene manager flags are set before any episode loads, so every scene load in
			// the run uses them.
			var Application = _view.Application;
			var SceneManager = _view.Application.SceneManager;
			SceneManager.SendLogicEnter = false;
			SceneManager.ClearScenesBeforeChange = true;
			SceneManager.ShowBusyViewOnLoad = true;

			// A null episode list skips the loop, and the run still stamps the end time, raises
			// the event and quits.
			var episodes = _view.Application.ChapterLoader.Episodes;
			if (episodes != null)
			{
				Debug.Log("Found " + episodes.Count() + " episodes.");

				foreach (var episode in episodes)
				{
					// The one SkipList set holds episode ids here, chapter names in
					// EpisodeBenchmark and scene asset ids in ChapterBenchmark.
					if (_settings.SkipList.Contains(episode.Id))
					{
						continue;
					}
					var eb = new EpisodeBenchmark();
					// The episode is appended only after its run resumes this coroutine, so the
					// list grows in episode order.
					yield return _view.Application.RunAsync(eb.RunEpisodeBenchmark(episode, _view, _path, _settings));
					_episodeBenchmarks.Add(eb);
				}
			}
			
			_timeStampEnd = System.DateTime.Now;

			Debug.Log("Benchmark Finished");
			
			// Handlers run before Application.Quit, so they are the last point at which results
			// can be read or saved.
			if (OnBenchmarkFinishedEventHandler != null)
				OnBenchmarkFinishedEventHandler(this);

			// Exit the Game
			UnityEngine.Application.Quit();
		}

#region Evaluation
		/// <summary>
		/// Visits every scene of every chapter of every episode and keeps the largest LoadingTime,
		/// TotalMem and screenshot FPS. Each maximum is taken separately, so the three may come
		/// from different scenes. Because each starts at its type's MinValue, a run with no scenes
		/// returns those values; for example, FPS stays Int32.MinValue when no screenshot exists.
		/// </summary>
		internal MaxPerformanceData GetMaxPerformanceData()
		{
			// Declared without new; this compiles only because MaxPerformanceData is a struct
			// whose fields are all assigned before it is returned.
			MaxPerformanceData mpd;
			mpd.LoadingTime = TimeSpan.MinValue;
			mpd.TotalMemory = Int64.MinValue;
			mpd.FPS = Int32.MinValue;

			foreach (EpisodeBenchmark eb in _episodeBenchmarks)
			{
				foreach (ChapterBenchmark cb in eb.ChapterBenchmarks)
				{
					foreach (SceneBenchmark sb in cb.SceneBenchmarks)
					{
						if(mpd.LoadingTime < sb.LoadingTime)
						{
							mpd.LoadingTime = sb.LoadingTime;
						}
						if(mpd.TotalMemory < sb.MemoryData.TotalMem)
						{
							mpd.TotalMemory = sb.MemoryData.TotalMem;
						}
						// FPS comes from screenshots only, so a scene without screenshots does not
						// change it.
						foreach (ScreenshotMetadata sm in sb.Screenshots)
						{
							if(mpd.FPS < sm.FPS)
							{
								mpd.FPS = sm.FPS;
							}
						}
					}
				}
			}

			return mpd;
		}
#endregion
	}
}

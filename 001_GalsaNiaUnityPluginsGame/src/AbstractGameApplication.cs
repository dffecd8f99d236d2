/*
 * Runs the game as one application object that a factory creates once through Initialize, which
 * builds a fixed set of components, wires their events and then starts them in rounds until every
 * one has reported back. A persistent hidden GameObject carries an ApplicationScript that runs
 * this object's coroutines and drives its per-frame calls. Once initialized, each frame fans out
 * to every component, advances the game context's sequence player and delayed events, and applies
 * pending screen resolution changes. Starting a chapter is a coroutine chain: stop any running
 * game, load the chapter, build a fresh context and control, start the core systems and pool
 * assets in frame-budgeted steps, then change scene; stopping tears the context down again. Pause
 * reasons are kept as flags and, with GameSpeed, turned into Time.timeScale at the end of every
 * frame.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using UnityEngine;
using Debug = UnityEngine.Debug;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.Media;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
//
namespace GalsaNia.UnityPlugins.Game {
	public abstract class AbstractGameApplication {

		public delegate void ApplicationEventHandler();
		public delegate void ApplicationSceneChangeEventHandler(Scene targetScene);

		/// <summary>
		/// Used for the DLC application key and to query the episodes application key
		/// </summary>
		public const string GAME_NAME = "Bout2";

		/// <summary>
		/// Set once, in SetApplicationInitialized, when no component is left pending or
		/// uninitialized; it is never reset here.
		/// </summary>
		protected bool _initialized = false;

		#region Static
		private static AbstractGameApplication instance;
		public static EventUtil<Action> AppInitComplete = new EventUtil<Action>();
		/// <summary>
		/// Only the first call creates and starts the application; later calls return the same
		/// instance. The constructor has already created the components and wired their events
		/// before InitializeComponents starts them.
		/// </summary>
		public static AbstractGameApplication Initialize() {
			if (instance == null) {
				instance = GameApplicationFactory.CreateInstance();
				instance.InitializeComponents();
			}
			return instance;
		}

		public bool Initialized {
			get { return _initialized; }
		}

		/// <summary>
		/// Null until Initialize has been called.
		/// </summary>
		public static AbstractGameApplication Instance {
			get { return instance; }
		}

		public static void RaiseAppInitComplete() {
			AppInitComplete.Invoke(new object[0]);
		}
		#endregion

		public const int EPISODE_START_SCORE = 1000;
		public const int HOTSPOT_COST = 10;
		public const int HINT_COST = 100;

		public const string LAYER_ASSET_PICKING = @"Asset Picking";
		public const string LAYER_MOVEMENT_PICKING = @"Movement Picking";
		public const string LAYER_GROUNDTYPE = @"Groundtype";

		public const string ANIMATION_EVENT_FUNCTION_NAME = "SetAnimationEvent";
		public const string SFX_EVENT_FUNCTION_NAME = "PlaySound";
		public const string STEPSOUND_LEFT_FUNCTION_NAME = "LeftDown";
		public const string STEPSOUND_RIGHT_FUNCTION_NAME = "RightDown";

		public const string CAMERA_ANIMATION_SRC_TAG = "CameraAnimationSource";

		#region Events
		//post initialized event
		public EventUtil<ApplicationEventHandler> PostInit = new EventUtil<ApplicationEventHandler>();
		#endregion
		
		/// <summary>
		/// Measures the time from InitializeComponents until the last component reports back; the
		/// result is logged in SetApplicationInitialized.
		/// </summary>
		protected Stopwatch _initTimer = new Stopwatch();

		#region Generated GameObject
		private GameObject _generatedGameObject;
		public GameObject GeneratedGameObject {
			get { return _generatedGameObject; }
		}
		private ApplicationScript _applicationScript;
		#endregion

		#region control & context
		private GameContext _currentContext;
		private UnityGameControl _currentControl;

		public GameContext GameContext {
			get { return _currentContext; }
		}

		public UnityGameControl GameControl {
			get { return _currentControl; }
		}
		#endregion

		#region ApplicationComponents
		/// <summary>
		/// Every created component, in creation order; the per-frame, quit and event fan-outs walk
		/// this list. The three lists below partition the same components by init progress:
		/// uninitialized, pending (Init called, not yet reported back) and initialized.
		/// </summary>
		protected List<AbstractApplicationComponent> _components;
		protected List<AbstractApplicationComponent> _unititializedComponents;
		protected List<AbstractApplicationComponent> _pendingComponents;
		protected List<AbstractApplicationComponent> _initializedComponents;
		public List<AbstractApplicationComponent> Components {
			get { return _components; }
		}

		public List<AbstractApplicationComponent> InitializedComponents {
			get { return _initializedComponents; }
		}
		#endregion
		
		#region ApplicationComponents
		public Config Config { get; protected set; }
		public QualityManager QualityManager { get; protected set; }
		public ResourceManager ResourceManager { get; protected set; }
		public SavegameManager SavegameManager { get; protected set; }
		public AchievementManager Achievements { get; protected set; }
		public ChapterLoader ChapterLoader { get; protected set; }
		public Picking Picking { get; protected set; }
		public MouseCursor Cursor { get; protected set; }
		public SceneManager SceneManager { get; protected set; }
		public CameraManager CameraManager { get; protected set; }
		public EffectManager EffectManager { get; protected set; }
		public FilterManager FilterManager { get; protected set; }
		public SoundManager SoundManager { get; protected set; }
		public GuiSystem GuiSystem { get; protected set; }
		public NetworkManager Network { get; protected set; }
		public MinigameManager Minigames { get; protected set; }
		public PartyManager Party { get; protected set; }
		public NotificationManager Notifications { get; protected set; }
		public SystemEventManager SystemEvents { get; protected set; }
		public InputManager InputManager { get; protected set; }
		public AbstractVideoPlayer VideoPlayer { get; protected set; }
		public BonusMaterialManager BonusMaterialManager { get; protected set; }
		public GuiElementFactory GuiElementFactory { get; protected set; }
		public InGameViewManager InGameViewManager { get; protected set; }
		public BookMenuViewManager BookMenuViewManager { get; protected set; }
		#endregion
		
		#region Views
		public AvatarView AvatarView { get; protected set; }
		public BookMenuView BookView { get; protected set; }
		public LoadingScreenView LoadingScreenView { get; protected set; }
		public BusyView BusyView { get; protected set; }
		public SplashScreenView SplashScreenView { get; protected set; }
		public StartScreenView StartScreenView { get; protected set; }
		public NotificationView NotificationView { get; protected set; }
		public ControllerPickingView ControllerPickingView { get; protected set; }
		public CreditsView CreditsView { get; protected set; }


		//DebugModule
		public DebugView.DebugView DebugView { get; protected set; }

		#endregion

		private ApplicationState _currentApplicationState;
		public ApplicationState ApplicationState {
			get { return _currentApplicationState; }
		}

		public ApplicationScript ApplicationScript {
			get { return _applicationScript; }
		}

		/// <summary>
		/// CreateApplicationComponents is virtual and called from this base constructor, so a
		/// derived override runs before the derived class's own constructor body has run.
		/// </summary>
		public AbstractGameApplication() {
			
			Application.runInBackground = true;
			Application.backgroundLoadingPriority = ThreadPriority.Low;

			GameCoreLogger.Callback = CoreLog;
			
			PathUtil.Initialize(this);

			ActionAutosave = false;
			GameSpeed = 1.0f;

			_generatedGameObject = new GameObject("## GENERATED ##");
			GameObject.DontDestroyOnLoad(_generatedGameObject);

			// The script must exist before RunAsync at the end of the constructor, because
			// RunAsync starts its coroutines on it.
			_applicationScript = _generatedGameObject.AddComponent<ApplicationScript>();
			_applicationScript.SetApplication(this);


			_currentApplicationState = ApplicationState.None;

			_components = new List<AbstractApplicationComponent>();
			_unititializedComponents = new List<AbstractApplicationComponent>();
			_pendingComponents = new List<AbstractApplicationComponent>();
			_initializedComponents = new List<AbstractApplicationComponent>();

			CreateApplicationComponents();

			// Depends on CreateApplicationComponents having set Config, SceneManager and
			// CameraManager; an override that leaves any of them null makes this throw.
			RegisterComponentEvents();

			RunAsync(LatestUpdate());
		}

		/// <summary>
		/// Called on application initialization to determine if the debug view should be enabled. Overwrite to specify.
		/// </summary>
		protected virtual bool IsDebugMode() {
			return false;
		}

		public virtual DebugLevel GetDebugLevel() {
			return DebugLevel.None;
		}

		/// <summary>
		/// Any debug level other than None counts as deluxe without touching the file system;
		/// otherwise the deluxe content directory has to exist.
		/// </summary>
		public virtual bool IsDeluxeEdition() {
			if (GetDebugLevel() != DebugLevel.None) {
				return true;
			}

			var deluxePath = PathUtil.GetDeluxeContentPath();
			return Directory.Exists(deluxePath);
		}

		/// <summary>
		/// Creates all unity components to be used in the game.
		/// Sequence is important as some components are depending on each other.
		/// </summary>
		protected virtual void CreateApplicationComponents() {
			Config = CreateComponent<Config>();
			ChapterLoader = CreateComponent<ChapterLoader>();
			QualityManager = CreateComponent<QualityManager>();
			ResourceManager = CreateComponent<ResourceManager>();
			SavegameManager = CreateComponent<SavegameManager>();
			Achievements = CreateComponent<AchievementManager>();
			Picking = CreateComponent<Picking>();
			InputManager = CreateComponent<InputManager>();
			SceneManager = CreateComponent<SceneManager>();
			CameraManager = CreateComponent<CameraManager>();
			EffectManager = CreateComponent<EffectManager>();
			FilterManager = CreateComponent<FilterManager>();
			SoundManager = CreateComponent<SoundManager>();
			Network = CreateComponent<NetworkManager>();
			Party = CreateComponent<PartyManager>();

			Notifications = CreateComponent<NotificationManager>();
			SystemEvents = CreateComponent<SystemEventManager>();
			GuiElementFactory = CreateComponent<GuiElementFactory>();
			GuiSystem = CreateComponent<GuiSystem>();

			InGameViewManager = CreateComponent<InGameViewManager>();
			BookMenuViewManager = CreateComponent<BookMenuViewManager>();

			Cursor = CreateComponent<MouseCursor>();

			SplashScreenView = CreateComponent<SplashScreenView>();
			LoadingScreenView = CreateComponent<LoadingScreenView>();
			BusyView = CreateComponent<BusyView>();
			Minigames = CreateComponent<MinigameManager>();
			AvatarView = CreateComponent<AvatarView>();
			BookView = CreateComponent<BookMenuView>();
			StartScreenView = CreateComponent<StartScreenView>();
			NotificationView = CreateComponent<NotificationView>();
			CreditsView = CreateComponent<CreditsView>();
			ControllerPickingView = CreateComponent<ControllerPickingView>();
		}

		//Init after Components have been initialized (used to call the PostInit events)
		protected virtual void AppPostInit() {}

		private void CoreLog(GameCoreLogger.CoreLogLevel level, string msg) {
			// The time is printed with the long time pattern followed by the fraction of a second
			// to four digits.
			String logMsg = String.Format("[CORE][{0:T} {0:ffff}] {1}", DateTime.Now, msg);
			switch (level) {
			case GameCoreLogger.CoreLogLevel.Error: Debug.LogError(logMsg); break;
			case GameCoreLogger.CoreLogLevel.Warning: Debug.LogWarning(logMsg); break;
			// Any level other than Error and Warning goes to the normal log.
			default: Debug.Log(logMsg); break;
			}
		}

		/// <summary>
		/// Wraps a component instantiation and registers the created component as uninitialized.
		/// </summary>
		protected virtual T CreateComponent<T>() where T : AbstractApplicationComponent {
			// Each component is registered twice: in the full list used for per-frame calls and in
			// the uninitialized list that ActivateComponents draws from.
			T component = InstantiateComponent<T>();
			_components.Add(component);
			_unititializedComponents.Add(component);
			return component;
		}

		/// <summary>
		/// Instantiates components
		/// </summary>
		/// <typeparam name="T"> The generic parameter; only accepts AbstractApplicationComponent children </typeparam>
		protected virtual T InstantiateComponent<T>() where T : AbstractApplicationComponent {
			// The component type needs a public constructor that accepts this application as its
			// single argument; otherwise Activator throws MissingMethodException.
			return Activator.CreateInstance(typeof(T), this) as T;
		}

		private void RegisterComponentEvents() {
			// Each handler only forwards to the matching Raise method, which then notifies every
			// component in the list.
			Config.ConfigChanged += delegate(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
				RaiseConfigChanged(oldConfig, newConfig);
			};
			SceneManager.SceneChangeRequested += delegate(SceneChangeRequest request, SceneChangeActions action) {
				RaiseSceneChangeRequested(request, action);
			};
			SceneManager.SceneChange += delegate(SceneChangeRequest request) {
				RaiseSceneChange(request);
			};
			SceneManager.SceneChanged += delegate(SceneChangeRequest request) {
				RaiseSceneChanged(request);
			};
			SceneManager.SceneChangeComplete += delegate(SceneChangeRequest request, SceneChangeActions action) {
				RaiseSceneChangeComplete(request, action);
			};
			CameraManager.ShotChanged += delegate(SceneCamera camera) {
				RaiseShotChanged(camera);
			};
		}

		/// <summary>
		/// Initializes the Components added from a derrived class.
		/// Called by the application instance initialization after construction has completed.
		/// </summary>
		public virtual void InitializeComponents() {
			// Reset before Start so the logged time covers this run only.
			_initTimer.Reset();
			_initTimer.Start();

			ActivateComponents();
		}
		/// <summary>
		/// Runs one round: every uninitialized component whose MayInitialize returns true is moved
		/// to pending and then has Init called. It is called again each time a component reports
		/// back, so components held back by MayInitialize start in a later round. If no component
		/// ever allows itself to start, the application never becomes initialized.
		/// </summary>
		protected void ActivateComponents() {
			List<AbstractApplicationComponent> mayInitialize = _unititializedComponents.FindAll(delegate(AbstractApplicationComponent comp) {
				return comp.MayInitialize();
			});

			_pendingComponents.AddRange(mayInitialize);

			// Removal happens before any Init call, so if an Init reports back at once and
			// re-enters this method, the re-entrant round cannot pick the same component a second
			// time. The loops walk the local snapshot, so changes to the member lists during Init
			// do not disturb them.
			mayInitialize.ForEach(delegate(AbstractApplicationComponent comp) {
				_unititializedComponents.Remove(comp);
			});

			mayInitialize.ForEach(delegate(AbstractApplicationComponent comp) {
				Debug.Log("[i] " + comp.ToString());
				comp.Init();
			});
		}

		/// <summary>
		/// Call back method which is called by the game components when they have finished
		/// their initalization
		/// </summary>
		public virtual void ComponentInitialized(AbstractApplicationComponent component) {
			// Reports from components that are not pending, such as a second report from the same
			// component, are ignored.
			if (_pendingComponents.Contains(component)) {
				_pendingComponents.Remove(component);
				_initializedComponents.Add(component);
				ActivateComponents();

				// The _initialized check keeps the completion steps from running twice. Example:
				// with three components, the third report empties pending while uninitialized is
				// already empty, so completion runs exactly then.
				if (_pendingComponents.Count == 0 && _unititializedComponents.Count == 0 && !_initialized) {
					SetApplicationInitialized();
				}
			}
		}

		/// <summary>
		/// Formats a list as its count followed by each entry and a separator, e.g. "[2] A; B; ",
		/// or "none" when the list is empty.
		/// </summary>
		private String ListToString(List<AbstractApplicationComponent> comps) {
			if (comps.Count == 0) {
				return "none";
			}
			String result = "[" + comps.Count + "] ";
			comps.ForEach(delegate (AbstractApplicationComponent comp) {
				result = result + comp.ToString() + "; ";
			});

			return result;
		}

		/// <summary>
		/// Called when all game components have finished their initialization
		/// </summary>
		private void SetApplicationInitialized() {
			_initTimer.Stop();
			Debug.Log("Application " + GetType() + " Inizialized in " + _initTimer.ElapsedMilliseconds + " ms");

			// Set before the PostInit handlers and hooks run, so they already see Initialized as
			// true.
			_initialized = true;

			PostInitComponents();

			AppPostInit();

			RaiseAppInitComplete();

			// Checked last, so a PostInit handler or an AppPostInit override can install its own
			// animation provider first; this default is only used when none has been set.
			if (!ResourceManager.HasAnimationResourceProvider) {
				ResourceManager.SetAnimationResourceProvider(new AssetBundleAnimationResourceProvider());
			}
		}

		public void PostInitComponents() {
			// Each handler runs in its own try block, so one failing handler is logged and does
			// not stop the later ones.
			foreach (ApplicationEventHandler handler in PostInit.GetInvocationList()) {
				try {
					handler();
				} catch (Exception ex) {
					Debug.LogError("error during post init of '" + handler.Target.GetType() + "': " + ex.Message + "\n" + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Called by the application script every frame.
		/// Will call OnUpdate() for all the components.
		/// Also updates delayed events.
		/// </summary>
		public virtual void OnUpdate() {
			// Nothing per-frame runs before initialization except the cleanup of finished thread
			// operations at the end.
			if (Initialized) {
				for (int i = 0; i < _components.Count; i++) {
					try {
						// Exceptions are logged per component so one failing component does not
						// skip the rest of the frame.
						_components[i].OnUpdate();
					} catch (Exception ex) {
						Debug.LogException(ex);
					}
				}

				if (_currentContext != null) {

					if (_currentApplicationState == ApplicationState.Ingame) {
						// Converts the frame time from seconds to whole milliseconds, e.g. 0.0167
						// s becomes 16; the fraction is cut off, not rounded.
						_currentContext.SequencePlayer.Update((int)(1000 * Time.deltaTime));
					}

					List<DelayedEvent> pendingEvents = new List<DelayedEvent>();
					// Delayed events only advance while in game and while the control allows
					// interaction with no blocking operation; otherwise the list stays empty and
					// nothing is dispatched.
					if (_currentContext.GameState != null && _currentApplicationState == ApplicationState.Ingame && GameControl.MayInteract(BlockOperations.None)) {
						_currentContext.GameState.UpdateDelayedEvents(Time.deltaTime, pendingEvents);
					}
					
					foreach (DelayedEvent döelayedEvent in pendingEvents) {
						// An event whose receiver id maps to no asset, or to an asset without
						// logic, is dropped.
						Asset asset = PoolManager.Instance.GetAssetById(döelayedEvent.ReceiverId);
						if (asset != null && asset.GetLogic() != null) {
							_currentContext.SendToLogic(asset.GetLogic(), döelayedEvent.Eventstring, döelayedEvent.Eventdata);
						}						
					}
				}
			}

			_threadOperations.RemoveAll(delegate(ThreadOperation op) {
				return op.IsDone;
			});
		}

		/// <summary>
		/// Stores all ThreadOperations. Will be removed from the list in OnUpdate() when isDone = true;
		/// </summary>
		private List<ThreadOperation> _threadOperations = new List<ThreadOperation>();

		bool _raiseScreenResolutionChange = false;
		/// <summary>
		/// A resolution change takes two late updates. Example: after SetResolution(1280x720) while
		/// running at 1920x1080, this frame's SetNewResolution calls Screen.SetResolution and sets
		/// the flag; on the next late update the actual screen size is looked up, current and new
		/// are both set to it so the comparison stops firing, and components get the old and new
		/// values.
		/// </summary>
		public void OnLateUpdate() {
			if (_raiseScreenResolutionChange) {
				Resolution oldResolution = _currentResolution;
				// GetResolution returns a default Resolution with zero size if the screen size is
				// not in Screen.resolutions.
				_currentResolution = _newResolution = GetResolution(Screen.width, Screen.height);

				RaiseScreenResolutionChange(oldResolution, _currentResolution);
				_raiseScreenResolutionChange = false;
			}
			
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnLateUpdate();
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
			SetNewResolution();
		}

		/// <summary>
		/// Runs forever as a coroutine on the application script, once per frame after rendering. A
		/// pause therefore takes effect on timeScale at the end of the frame in which it was
		/// requested.
		/// </summary>
		IEnumerator LatestUpdate() {
			while (true) {
				yield return new WaitForEndOfFrame();
				Time.timeScale = Paused ? 0.0f : GameSpeed;
			}
		}

		public void OnGui() {
			// Debug key handling is only active at the Development debug level.
			if (GetDebugLevel() == DebugLevel.Development) {
				DebugKeys.OnGUI(this);
			}
		}

		private void SetNewResolution() {
			if (!_currentResolution.Equals(_newResolution)) {
				Screen.SetResolution(_newResolution.width, _newResolution.height, Config.Data.Fullscreen);
				_raiseScreenResolutionChange = true;
			}
		}

		public virtual void OnQuit() {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnQuit();
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}
		#region Event methods
		/// <summary>
		/// All components see the old and new context and control before the caller destroys the
		/// old ones. When a game is unloaded, the new context and control are null.
		/// </summary>
		private void RaiseGameContextChanged(GameContext oldContext, GameContext context, UnityGameControl oldControl, UnityGameControl control) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnGameContextChanged(oldContext, context, oldControl, control);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
			// Only a forced collection is gated by ForceGarbageCollector; the count log always
			// runs.
			if (ForceGarbageCollector) {
				MemoryUtil.ForceGarbageCollection("game contect changed");
			}
			Debug.Log("Total Contexts: " + GameContext.ContextCount + " game contexts");
		}

		private void RaiseApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnApplicationStateChanged(oldState, newState);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseScreenResolutionChange(Resolution oldResotion, Resolution newResolution) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnScreenResolutionChanged(oldResotion, newResolution);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		public void RaiseConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnConfigChanged(oldConfig, newConfig);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnSceneChangeRequested(request, actions);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseSceneChange(SceneChangeRequest request) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnSceneChange(request);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseSceneChanged(SceneChangeRequest request) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnSceneChanged(request);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnSceneChangeComplete(request, actions);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		private void RaiseShotChanged(SceneCamera newShot) {
			for (int i = 0; i < _components.Count; i++) {
				try {
					_components[i].OnShotChanged(newShot);
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}
		#endregion

		/// <summary>
		/// Called from the application beans to start:
		/// start the loading of a chapter package
		/// start a game for this chapter (default start parameters)
		/// </summary>
		public void StartEpisode(string episodeName) {
			// If no episode info is found, the null is passed on and nothing is started.
			EpisodeInfo episode = ChapterLoader.GetEpisodeInfo(episodeName);

			StartEpisode(episode);
		}

		/// <summary>
		/// Starts the first chapter at its own start scene, with no saved game state and no global
		/// state; a null episode or one without chapters is ignored.
		/// </summary>
		public void StartEpisode(EpisodeInfo episode) {
			if (episode != null && episode.Chapters.Length > 0) {
				StartChapter(episode.Id, episode.Chapters[0].ChapterName, null, episode.Chapters[0].StartScene, null);
			}
		}

		/// <summary>
		/// Called from the application beans to start:
		/// start the loading of a chapter package
		/// start a game for this chapter with specific parameters
		/// </summary>
		public void StartChapter(string episode, string chapter, GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
			// Only logs whether a game state was passed, not its content, then runs the actual
			// work as a coroutine.
			Debug.Log("StartChapter('" + episode + "', '" + chapter + "', '" + (gamestate != null) + "', '" + targetScene + "')");
			RunAsync(StartChapterAsync(episode, chapter, gamestate, targetScene, globals));
		}

		/// <summary>
		/// Does nothing unless an episode and a chapter are loaded.
		/// </summary>
		public virtual void ChapterComplete() {
			if (ChapterLoader.LoadedEpisode == null) {
				return;
			}
			if (ChapterLoader.LoadedChapter == null) {
				return;
			}

			Achievements.ChapterComplete(GetCurrentChapterName());
			// The next chapter is looked up inside the current episode first. If there is none,
			// the named next episode is unlocked, autosaved and its first chapter used. If that
			// next episode has no info or no chapters, nextChapter keeps whatever
			// TryGetNextChapter left in it.
			string nextEpisode = ChapterLoader.LoadedEpisode.Id;
			ChapterInfo nextChapter;
			if (!ChapterLoader.LoadedEpisode.TryGetNextChapter(GetCurrentChapterName(), out nextChapter)) {
				nextEpisode = ChapterLoader.LoadedEpisode.NextEpisode;
				if (!string.IsNullOrEmpty(nextEpisode)) {
					Config.UnlockEpisode(nextEpisode);
					SavegameManager.EpisodeAutosave(nextEpisode);
					EpisodeInfo nextEpisodeInfo = ChapterLoader.GetEpisodeInfo(nextEpisode);
					if (nextEpisodeInfo != null && nextEpisodeInfo.Chapters.Length > 0) {
						nextChapter = nextEpisodeInfo.Chapters[0];
					}
				}
			}
			if (nextChapter != null) {
				// The current global state is exported and carried into the next chapter, while
				// the game state starts from the chapter's default.
				StartChapter(nextEpisode, nextChapter.ChapterName, null, nextChapter.StartScene, GameContext.GlobalSystem.ExportState());
			} else {
				PostChapterComplete();
			}
		}

		/// <summary>
		/// When there is no next chapter, the game is stopped, the episode unloaded and the
		/// application returned to the main menu.
		/// </summary>
		protected virtual void PostChapterComplete() {
			RunAsync(AsyncStopGame(true, ApplicationState.MainMenu));
		}

		public IEnumerator StartChapterAsync(string episode, string chapter, GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
			Debug.Log("StartChapterAsync('" + episode + "', '" + chapter + "', '" + (gamestate != null) + "', '" + targetScene + "')");
			// Both views are told the target chapter before the state changes to Loading, so they
			// can show it while loading.
			LoadingScreenView.SetTargetedChapter(chapter);
			BusyView.SetTargetedChapter(chapter);
			SetApplicationState(ApplicationState.Loading);
			if (_currentContext != null) {
				// Stops a running game first and waits for it; the episode is only unloaded when
				// the new chapter belongs to another episode, and the stop goes to the "empty"
				// scene while staying in Loading.
				yield return RunAsync(AsyncStopGame(GetCurrentEpisodeName() != episode, ApplicationState.Loading, "empty"));
			}
			if (EnsureEpisode(episode)) {
				yield return RunAsync(ChapterLoader.LoadChapterAsync(episode, chapter));
				// A load that left no chapter, or a different one, counts as failed: the game is
				// stopped back to the main menu.
				if (ChapterLoader.LoadedChapter == null || ChapterLoader.LoadedChapter.ChapterName != chapter) {
					AbortStart();
					BusyView.Hide(BusyView.Cause.LoadingChapter);
					yield break;
				}
				ResourceManager.SetChapter(episode, chapter);
				// Yielding the coroutine waits until StartGame has finished, including its scene
				// change, before PostStartChapterAsync switches to Ingame.
				yield return RunAsync(StartGame(gamestate, targetScene, globals));
				PostStartChapterAsync(gamestate != null, chapter);
			} else {
				AbortStart();
			}
			// Also reached after a failed EnsureEpisode, so the busy view is hidden on that path
			// too; the early exit above after a failed chapter load hides it as well.
			BusyView.Hide(BusyView.Cause.LoadingChapter);
		}
		
		private void AbortStart() {
			StopGame(true, ApplicationState.MainMenu);
		}

		/// <summary>
		/// Ensures the chapter is available for the player and 
		/// return false if not (if the user shouldnt be able to play this chapter).
		/// </summary>
		public virtual bool EnsureEpisode(string episode) {
			return true;
		}
		protected virtual void PostStartChapterAsync(bool isLoad, String chapter) {
			SetApplicationState(ApplicationState.Ingame);
		}

		/// <summary>
		/// Builds the new context and control before the old ones are destroyed, so the change
		/// event can hand both pairs to the components. Because this is an iterator, the
		/// missing-chapter exception is thrown when the coroutine first runs, not when StartGame is
		/// called.
		/// </summary>
		private IEnumerator StartGame(GameState gamestate = null, string targetScene = null, GlobalState globals = null) {
			if (ChapterLoader.LoadedChapter == null) {
				throw new Exception("No Chapter loaded!");
			}
			var oldContext = _currentContext;
			var oldControl = _currentControl;
			_currentContext = new UnityGameContext(this);
			_currentControl = new UnityGameControl(this, _currentContext);

			ManualSpanPoint manualSpanPoint = null;

			if (gamestate != null) {
				// A passed game state is recreated against the loaded chapter's data binding
				// instead of being used as given.
				gamestate = GameState.Create(gamestate, ChapterLoader.LoadedChapter.DataBinding);

				XmlElement currentCharacterNode = gamestate.GetCurrentCharacterNode();

				if (currentCharacterNode != null) {
					// Only a character node carrying both position and rotation yields a spawn
					// point; the attributes are removed after being read so they are not kept in
					// the game state. The spawn point is only used when no target scene is given.
					if (currentCharacterNode.HasAttribute("position") && currentCharacterNode.HasAttribute("rotation")) {
						manualSpanPoint = new ManualSpanPoint(currentCharacterNode);
						currentCharacterNode.RemoveAttribute("position");
						currentCharacterNode.RemoveAttribute("rotation");
					}
				}
			}

			bool defaultGamestate = false;

			// Without a saved state the chapter default is used with an empty current scene id,
			// and the quest system later gets the chapter's default quest data.
			if (gamestate == null) {
				gamestate = GameState.Create(ChapterLoader.LoadedChapter.DefaultGameState, ChapterLoader.LoadedChapter.DataBinding);
				gamestate.SetCurrentSceneId("");
				defaultGamestate = true;
			}

			gamestate.UpdateDataBinding();
			gamestate.CleanUp();

			_currentContext.GameState = gamestate;

			PoolManager.Instance.CurrentGameState = gamestate;


			ChapterLoader.LoadedChapter.ExportedFunctions.SetGameContext(_currentContext);

			// Components are notified after the game state has been set on the new context and
			// pool manager, so they see a filled context.
			RaiseGameContextChanged(oldContext, _currentContext, oldControl, _currentControl);
			if (oldContext != null) {
				oldContext.Destroy();
			}
			if (oldControl != null) {
				oldControl.Destroy();
			}
			oldContext = null;
			oldControl = null;

			// The systems start in this order; the avatar and inventory are given the current
			// character only after the party has started.
			_currentContext.SequencePlayer.Reset();
			_currentContext.QuestSystem.Start(_currentContext);
			if (defaultGamestate) {
				_currentContext.QuestSystem.InitDefaultData(ChapterLoader.LoadedChapter.DefaultQuestState);
			}
			_currentContext.GlobalSystem.Start(globals);
			_currentContext.Inventory.Start();
			_currentContext.Party.Start();
			_currentContext.Avatar.Character = _currentContext.CurrentCharacter;
			_currentContext.Inventory.CurrentCharacter = _currentContext.CurrentCharacter.Id;

			if (ForceGarbageCollector) {
				MemoryUtil.ForceGarbageCollection("systems started");
			}

			ChapterLoader.LoadedChapter.DataBinding.Start();
			if (ForceGarbageCollector) {
				MemoryUtil.ForceGarbageCollection("binding started");
			}

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// Steps the asset start enumerator directly and yields a frame only once the frame
			// budget has been used. Example: with the default 33 ms and steps of 10 ms each, the
			// fourth step brings the elapsed time to 40 ms, the loop yields, and the stopwatch
			// restarts at zero.
			var loadingEnum = ChapterLoader.LoadedChapter.Pools.AsyncStartAssets(_currentContext);
			while (loadingEnum.MoveNext()) {

				if (stopwatch.ElapsedMilliseconds > FrameLoadDuration) {
					yield return null;
					if(ForceGarbageCollector) {
						System.GC.Collect();
						System.GC.WaitForPendingFinalizers();
						yield return null;
					}
					stopwatch.Reset();
					stopwatch.Start();
				}
			}
			// This collection runs regardless of ForceGarbageCollector.
			MemoryUtil.ForceGarbageCollection("assets started");
			if (targetScene != null) {
				// An explicit target scene always opens with the "default" shot; otherwise the
				// scene, shot and spawn point stored in the game state are used.
				yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildGameStartedSceneChange(targetScene, "default")));
			} else {
				yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildGameStartedSceneChange(gamestate.GetCurrentSceneId(), gamestate.GetCurrentShot(), manualSpanPoint)));
			}
		}
		
		#region Ingame Methods

		/// <summary>
		/// Does nothing if no game is running. It expects a chapter to be loaded while a context
		/// exists, since it stops that chapter's data binding and pool assets before unloading it.
		/// </summary>
		public void UnloadGame(bool unloadEpisode) {
			if (_currentContext != null) {
				_currentContext.Avatar.Reset();

				_currentContext.QuestSystem.Stop();
				_currentContext.Inventory.Stop();
				_currentContext.Party.Stop();
				_currentContext.SequencePlayer.Stop();
				_currentContext.DialogSystem.Stop();

				_currentContext.MinigameSystem.Stop();
				
				_currentContext.GameState.ClearDataBinding();

				ChapterLoader.LoadedChapter.DataBinding.Stop();

				ChapterLoader.LoadedChapter.Pools.StopAssets();

				ChapterLoader.UnloadChapter();
				if (unloadEpisode) {
					ChapterLoader.UnloadEpisode();
				}
			
				GameContext oldContext = _currentContext;
				UnityGameControl oldControl = _currentControl;
				// The fields are cleared before the change event, so components see null as the
				// new context and control while the old ones still exist.
				_currentContext = null;
				_currentControl = null;

				RaiseGameContextChanged(oldContext, _currentContext, oldControl, _currentControl);
				if (oldContext != null) {
					oldContext.Destroy();
				}
				if (oldControl != null) {
					oldControl.Destroy();
				}
				Debug.Log("Game Stopped!");
				if (ForceGarbageCollector) {
					MemoryUtil.ForceGarbageCollection("game stopped");
				}
			}
		}

		/// <summary>
		/// Starts the stop as a coroutine without waiting for it, going through the "start" scene.
		/// </summary>
		public void StopGame(bool unloadEpisode, ApplicationState targetedState = ApplicationState.MainMenu) {
			RunAsync(AsyncStopGame(unloadEpisode, targetedState, "start"));
		}

		protected IEnumerator AsyncStopGame(bool unloadEpisode, ApplicationState state, string targetScene = "start") {

			// Loading is set first, even when the target state is something else; the target state
			// is applied only after unloading.
			SetApplicationState(ApplicationState.Loading);

			if (_currentContext != null) {
				// Empty current scene
				_currentContext.SequencePlayer.Stop();
				_currentContext.DialogSystem.Stop();
			}
			// The scene change to the quit target is skipped in the editor, so there the game is
			// unloaded without leaving the current scene.
			if (!Application.isEditor) {
				Debug.Log("change level ...");
				yield return RunAsync(SceneManager.ChangeSceneAsync(SceneChangeFactory.BuildQuitGameChange(targetScene)));
				Debug.Log("... level changed!");
			}

			Debug.Log("unloading bundles ...");
			UnloadGame(unloadEpisode);
			Debug.Log("... bundles unloaded!");

			if (this.ApplicationState != state) {
				SetApplicationState(state);
			}
		}
		#endregion

		/// <summary>
		/// Setting the current state again is ignored and raises no event.
		/// </summary>
		public virtual void SetApplicationState(ApplicationState state) {
			if (state != _currentApplicationState) {
				ApplicationState oldState = _currentApplicationState;
				Debug.Log("Set ApplicationState: " + oldState + " -> " + state);
				_currentApplicationState = state;
				
				RaiseApplicationStateChanged(oldState, _currentApplicationState);
			}
		}

		public bool Paused {
			get {
				return _paused != PauseOperations.None;
			}
		}

		PauseOperations _paused = PauseOperations.None;
		/// <summary>
		/// Reasons are combined as flags, and the sound is only paused when the first reason
		/// arrives. Example: Pause(A) pauses sound, Pause(B) only adds B; UnPause(A) leaves B so
		/// the game stays paused, and UnPause(B) clears the last bit and resumes sound.
		/// </summary>
		public virtual void Pause(PauseOperations reason) {
			if (reason == PauseOperations.None) {
				return;
			}
			if (_paused == PauseOperations.None) {
				SoundManager.Pause();
			}
			_paused |= reason;
		}

		public virtual void UnPause(PauseOperations reason) {
			// Remove the unpaused reason by inverting the bit, so all bits are set except the one that should be removed
			_paused &= ~reason;
			if (_paused == PauseOperations.None) {
				SoundManager.UnPause();
			}
		}

		#region Screen Resolution
		public Resolution CurrentResolution {
			get { return _currentResolution; }
		}

		/// <summary>
		/// The fullscreen flag is only assigned when it actually changes.
		/// </summary>
		public void SetFullscreen(bool fullscreen) {
			if (Screen.fullScreen != fullscreen) {
				Screen.fullScreen = fullscreen;
			}
		}

		/// <summary>
		/// Only records the request; the switch happens in OnLateUpdate through SetNewResolution.
		/// </summary>
		public void SetResolution(Resolution resolution) {
			if (!_newResolution.Equals(resolution)) {
				_newResolution = resolution;
			}
		}

		/// <summary>
		/// Finds the first supported screen resolution with exactly this width and height, or a
		/// default Resolution with zero size if there is none.
		/// </summary>
		protected Resolution GetResolution(int width, int height) {
			return Array.Find(Screen.resolutions, resolution => resolution.width == width && resolution.height == height);
		}

		protected Resolution _newResolution;
		protected Resolution _currentResolution;
		#endregion

		/// <summary>
		/// Shut down the application.
		/// </summary>
		public virtual void Shutdown() {
			Debug.Log("GAME SHUTDOWN!");
			Application.Quit();
		}

		#region helper methods

		public string GetGameName() {
			return GAME_NAME;
		}

		private string _version = null;
		/// <summary>
		/// Read once and cached, including the "UNDEFINED" fallback, so a version file added later
		/// is not picked up. The file content is used as is, including any trailing line break.
		/// </summary>
		public virtual string GetGameVersion() {
			if (_version == null) {
				var file = PathUtil.CombinePath(PathUtil.GetDataPath(), "version");
				if (File.Exists(file)) {
					_version = File.ReadAllText(file);
				}
				else {
					_version = "UNDEFINED";
				}
			}
			return _version;
		}

		public string GetCurrentEpisodeName() {
			if (ChapterLoader.LoadedEpisode != null) {
				return ChapterLoader.LoadedEpisode.Id;
			}
			return null;
		}
		public string GetCurrentChapterName() {
			if (ChapterLoader.LoadedChapter != null) {
				return ChapterLoader.LoadedChapter.ChapterName;	
			}
			return null;
		}

		public virtual bool IsChapterAvailable(String episodeName, String chapter) {
			if (Application.isEditor) {
				return true;
			}

			var episode = ChapterLoader.GetEpisodeInfo(episodeName);

			// Outside the editor a chapter counts as available only if its episode is known, its
			// status is Installed, and it lists that chapter name.
			return episode != null &&
				episode.Status <= EpisodeStatus.Installed &&
				Array.Exists(episode.Chapters, delegate(ChapterInfo chapterInfo) {
					return chapterInfo.ChapterName == chapter;
				});
		}

		/// <summary>
		/// Both branches read the loaded chapter, so this throws if no chapter is loaded.
		/// </summary>
		public AbstractAssetLoader GetFileLoader(Boolean global) {
			if (global) {
				return ChapterLoader.LoadedChapter.GlobalLoader;
			}
			return ChapterLoader.LoadedChapter.ChapterLoader;
		}

		/// <summary>
		/// Find component in the object hierarchy.
		/// Checks go and all parents for the component.
		/// </summary>
		public T FindComponent<T>(GameObject go) where T : MonoBehaviour {
			// Checks the object itself first, then recurses up the parent chain; it returns null
			// when the root is reached without a match.
			T result = go.GetComponent<T>();
			if (result != null) {
				return result;
			}
			if (go.transform.parent != null) {
				return FindComponent<T>(go.transform.parent.gameObject);
			}
			return null;
		}

		/// <summary>
		/// Return path to game data either for a release build or editor.
		/// </summary>
		public virtual string GetDataPath() {

			// In the editor the path is three levels above the Assets folder and is neither cached
			// nor checked.
			if (Application.isEditor) {
				return PathUtil.CombinePath(Application.dataPath, "..", "..", "..");
			}
			if (_dataPath == null) {

				string defaultResult = PathUtil.CombinePath(Application.dataPath, "..");
					
				// On the macOS player the data folder is one level deeper, so one more level is
				// climbed.
				if (Application.platform == RuntimePlatform.OSXPlayer) {
					defaultResult = PathUtil.CombinePath(defaultResult, "..");
				}

				//dependent on executable name in uppercase or lowercase or file structure		
				if (CheckAndSetDataPath(PathUtil.CombinePath(defaultResult, "Data"))) {
					//previously uppercase
				} else if (CheckAndSetDataPath(PathUtil.CombinePath(defaultResult, "data"))) {
					//previously lowercase
				} else if (CheckAndSetDataPath(PathUtil.CombinePath(defaultResult, "..", "Data"))) {
					// newer mono bundle structure
				} else if (CheckAndSetDataPath(PathUtil.CombinePath(defaultResult, "..", "data"))) {
					// newer mono bundle structure and lowercase
				} else {
					// no Data direct at the package
					_dataPath = Application.streamingAssetsPath;
				}
			}
			
			return _dataPath;
		}

		/// <summary>
		/// Sets the cached data path only when the directory exists.
		/// </summary>
		private bool CheckAndSetDataPath(String possiblePath) {
			if(Directory.Exists(possiblePath)) {
				_dataPath = possiblePath;
				Debug.Log("Loading GameData from '" + possiblePath +"'");
				return true;
			}
			else {
				Debug.LogWarning("GameData not found at '" + possiblePath + "'");
				return false;
			}
		}
		
		/// <summary>
		/// In the editor all episodes share the data path; in a build each episode has a subfolder
		/// named after it.
		/// </summary>
		public virtual string GetEpisodeDataPath(string episode) {
			if (Application.isEditor) {
				return GetDataPath();
			}

			return PathUtil.CombinePath(GetDataPath(), episode);
		}

		private String _dataPath = null;
		
		public virtual string GetUserPath() {
			return PathUtil.CombinePath(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), GAME_NAME);
		}
		#endregion

		/// <summary>
		/// Coroutines run on the application script's GameObject, which survives scene loads.
		/// </summary>
		public UnityEngine.Coroutine RunAsync(IEnumerator operation) {
			return _applicationScript.RunAsync(operation);
		}

		/// <summary>
		/// Forwards to RunAsync unchanged, so the operation runs as an ordinary coroutine on the
		/// main thread.
		/// </summary>
		public UnityEngine.Coroutine RunAsyncThreadded(IEnumerator operation) {
			return RunAsync(operation);
		}

		public bool ActionAutosave { get; set; }

		/// <summary>
		/// Allows adjusting the game speed - use with care as this multiplies with the expected speed (randomly taken from a XML or animation speed)
		/// Normal speed is speed = 1.0f.
		/// Should not be faster than speed = 4.0f.
		/// </summary>
		public float GameSpeed { get; set; }
		
		/// <summary>
		/// Milliseconds of asset starting allowed per frame in StartGame before it yields a frame.
		/// </summary>
		public virtual int FrameLoadDuration {
			get { return 33; }
		}

		/// <summary>
		/// Gates the optional collections during context changes, system start and unloading, plus
		/// the extra collection between loading frames in StartGame.
		/// </summary>
		public virtual bool ForceGarbageCollector {
			get { return false; }
		}

		public virtual float TextScale {
			get { return 1; }
		}
	}
}

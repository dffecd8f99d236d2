/*
 * Unity component that overlays a debug menu showing frame rate, Mono memory, game version and a
 * set of switchable debug modes. SetApplication fills the mode list according to the application's
 * debug level. It must run before Update or OnGUI, because both read the application and index
 * into the list. The camera and scene managers it receives are forwarded to every mode, and
 * scene-change events from the scene manager are relayed to all modes. Keys or joystick buttons
 * toggle the menu, and timed messages appear at the bottom of the screen whether or not the menu
 * is open.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	[AddComponentMenu("GalsaNia/Debug-View")]
	public class DebugView : MonoBehaviour,
							 IApplicationComponentBehaviour<CameraManager>,
							 IApplicationComponentBehaviour<SceneManager>
	{
		private bool _enabled;
		public bool Enabled
		{
			get { return _enabled; }
		}

		private AbstractGameApplication _application;
		public AbstractGameApplication Application
		{
			get { return _application; }
		}

		public int menuWidth = 400;
		/// <summary>
		/// Seconds of accumulated frame time after which the FPS and memory figures are recomputed.
		/// </summary>
		private float updateInterval = 0.5f;

		private Vector2 scrollPos = new Vector2(0f, 0f);
		private Texture2D _bgTexture;
		private GUIStyle _bgStyle;
		private List<DebugMode> _modes = new List<DebugMode>();
		private List<string> _messages = new List<string>();

		public void Start()
		{
			Debug.Log("Created debug view");
		}


		#region FPS Counter

		private float accum; // FPS accumulated over the interval
		private float frames; // Frames drawn over the interval
		private int lastFps;
		/// <summary>
		/// Mono used size and heap size in MiB, refreshed together with the FPS.
		/// </summary>
		private double usedMem, maxMem;
		public int LastFps
		{
			get { return lastFps; }
		}

		#endregion

		/// <summary>
		/// True while the menu is shown and the point lies in its left column. For example, with
		/// menuWidth 400 a point at x 350 is covered and a point at x 450 is not.
		/// </summary>
		public bool IsClipping(Vector2 pos)
		{
			return _enabled && pos.x < menuWidth;
		}

		public void SetArea(Rect rect)
		{
			viewArea = rect;
		}

		/// <summary>
		/// The version mode is always added, so the list holds at least one mode. Debug adds the
		/// chapter, savegame and sequence modes, and AdvancedDebug adds the quality, benchmark and
		/// scene modes on top of those.
		/// </summary>
		public void SetApplication(AbstractGameApplication application)
		{
			_application = application;
			var debugLevel = _application.GetDebugLevel();


			_modes.Add(new VersionDebugMode(this));

			if (debugLevel >= DebugLevel.Debug)
			{
				_modes.Add(new ChapterDebugMode(this));
				_modes.Add(new ConsolesSavegameDebugMode(this));
				_modes.Add(new SequenceDebugMode(this));
			}

			if (debugLevel >= DebugLevel.AdvancedDebug)
			{
				_modes.Add(new QualityDebugMode(this));
				_modes.Add(new BenchmarkMode(this));
				_modes.Add(new MonoBenchmarkMode(this));
				_modes.Add(new SceneDebugMode(this));
			}
		}

		public void Hide()
		{
			_enabled = false;
		}

		/// <summary>
		/// The 1x1 half-transparent grey texture and its style are created on first use and then
		/// reused for every panel.
		/// </summary>
		protected GUIStyle GetBackgroundStyle()
		{
			if(_bgTexture == null)
			{
				_bgTexture = new Texture2D(1, 1);
				_bgTexture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
				_bgTexture.Apply();
			}
			
			if(_bgStyle == null)
			{
				_bgStyle = new GUIStyle();
				_bgStyle.normal.background = _bgTexture;
			}
			return _bgStyle;
		}

		#region Component-Events

		private CameraManager _cameraManager;

		public void SetComponent(CameraManager mgr)
		{
			if (_cameraManager != mgr)
			{
				_cameraManager = mgr;
				_modes.ForEach((mode) => mode.SetComponent(_cameraManager));
			}
		}

		private SceneManager _sceneManager;
		private Rect? viewArea;

		/// <summary>
		/// Unsubscribes from the previous manager before switching, so its events no longer reach
		/// the modes, and then subscribes to the new one; passing the same manager again does
		/// nothing.
		/// </summary>
		public void SetComponent(SceneManager mgr)
		{
			if (_sceneManager != mgr)
			{
				if (_sceneManager != null)
				{
					_sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
					_sceneManager.SceneChange -= OnSceneChange;
				}

				_sceneManager = mgr;
				_modes.ForEach((mode) => mode.SetComponent(_sceneManager));

				if (_sceneManager != null)
				{
					_sceneManager.SceneChangeComplete += OnSceneChangeComplete;
					_sceneManager.SceneChange += OnSceneChange;
				}
			}
		}


		private void OnSceneChange(SceneChangeRequest request)
		{
			_modes.ForEach((mode) => mode.OnSceneChange(request));
		}

		/// <summary>
		/// Only the completion event reaches OnSceneChanged, which modes such as the chapter menu
		/// use to rebuild their state.
		/// </summary>
		private void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
		{
			_modes.ForEach((mode) => mode.OnSceneChanged(request));
		}

		#endregion

		#region Unity-Events
		public void Update()
		{
			UpdateStats();
			// Above the Foundation level, Shift+D, F12, the second joystick's button 16, or
			// joystick button 9 in the editor toggle the menu; at Foundation level no input opens
			// it.
			if (Application.GetDebugLevel() > DebugLevel.Foundation)
			{
				if( (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftShift)) || Input.GetKeyDown(KeyCode.F12) )
				{ // Key combination Shift+D ... show debugging information
					_enabled = !_enabled;
				}

				if (Input.GetKeyDown(KeyCode.Joystick2Button16) || ((UnityEngine.Application.isEditor && Input.GetKeyDown(KeyCode.JoystickButton9))))
				{
					_enabled = !_enabled;
				}
			}

			if (!_enabled)
			{
				return;
			}

			// Mode switching and the current mode's Update only run while the menu is shown.
			if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.JoystickButton4))
			{
				NextMode();
			}

			if (Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.JoystickButton5))
			{
				PreviousMode();
			}

			if(Input.GetKeyDown(KeyCode.Joystick2Button14))
			{
				NextMode();
			}

			if (Input.GetKeyDown(KeyCode.Joystick2Button13))
			{
				PreviousMode();
			}

			_modes[_currentMode].Update();
		}

		private void NextMode()
		{
			_currentMode = (_currentMode + 1) % _modes.Count;
		}

		private void PreviousMode()
		{
			// Adding Count - 1 keeps the operand non-negative so the index wraps around: with 4
			// modes, going back from 0 gives (0 + 3) % 4 = 3.
			_currentMode = (_currentMode + _modes.Count - 1) % _modes.Count;
		}

		private int _currentMode = 0;

		private void UpdateStats()
		{
			// Uses the GUI system's delta time when it is available and falls back to Unity's
			// frame time otherwise.
			if(Application != null && Application.GuiSystem != null)
			{
				accum += Application.GuiSystem.DeltaTime;
			}
			else
			{
				accum += Time.deltaTime;
			}
			++frames; // Add a frame since a call to this method

			// Example: 31 frames over 0.52 s gives 31 / 0.52 ≈ 59.6, which is truncated to 59. The
			// memory sizes are bytes divided by 1048576 to give MiB.
			if(accum > updateInterval)
			{
				// Calculate new FPS
				lastFps = (int) (frames/accum);
				accum = 0f; // Clear FPS accumulated
				frames = 0f; // Zero out frames
				usedMem = Profiler.GetMonoUsedSize()/1048576.0;
				maxMem = Profiler.GetMonoHeapSize() / 1048576.0;
			}
		}

		public void OnGUI()
		{
			if (_enabled)
			{
				// When SetArea has supplied a rectangle, the whole menu is drawn inside it;
				// otherwise it starts at the top-left of the screen.
				if(viewArea != null) GUILayout.BeginArea(viewArea.Value);

				GUILayout.BeginVertical(GUILayout.Width(menuWidth));
				GUILayout.BeginVertical(GetBackgroundStyle());
				GUILayout.Label(GetCurrentScene());
				GUILayout.Label("FPS: " + lastFps);
				GUILayout.Label("Version: " + _application.GetGameVersion());
				GUILayout.Label("Mono: " + usedMem.ToString("0.00") + "/" + maxMem.ToString("0.00"));

				GUILayout.BeginHorizontal(GetBackgroundStyle());
				if (GUILayout.Button("<", GUILayout.Width(20)))
				{
					PreviousMode();
				}
				if (GUILayout.Button(">", GUILayout.Width(20)))
				{
					NextMode();
				}
				GUILayout.Label(_modes[_currentMode].Name);
				GUILayout.EndHorizontal();
				GUILayout.Label(_modes[_currentMode].Description);

				GUILayout.EndVertical();

				// Only the mode's own content scrolls; the header with the stats and the mode
				// switcher stays fixed.
				scrollPos = GUILayout.BeginScrollView(scrollPos);
				_modes[_currentMode].PrintContent();
				GUILayout.EndScrollView();
				GUILayout.EndVertical();

				if(viewArea != null) GUILayout.EndArea();
			}

			// Messages are drawn even when the menu is hidden, pushed to the bottom of a
			// full-screen area by the flexible space above them.
			if(_messages.Count > 0)
			{
				GUILayout.BeginArea(new Rect(0f, 0f, Screen.width, Screen.height));
				GUILayout.FlexibleSpace();
				GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();

				foreach(string message in _messages)
				{
					GUILayout.Label(message);
				}

				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				GUILayout.EndArea();
			}
			
		}

		private string GetCurrentScene()
		{
			return UnityEngine.Application.loadedLevelName;
		}

		#endregion

		/// <summary>
		/// Each message is removed by its own coroutine after time seconds. List.Remove drops the
		/// first equal string, so identical messages each lose one copy per expiry.
		/// </summary>
		internal void ShowMessage(string message, float time)
		{
			_messages.Add(message);
			StartCoroutine(RemoveMessage(message, time));
		}

		private IEnumerator RemoveMessage(string message, float time)
		{
			yield return new WaitForSeconds(time);
			_messages.Remove(message);
		}
	}
}

// Stand-in for the Unity engine: FrameLoop, the host-side driver of frames (not a Unity type).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Host side. Step() runs one frame in Unity's order: input edges, Time, Graphics.BeginFrame,
    /// finished level loads and async operations, pending Start calls, WaitForFixedUpdate
    /// coroutines, EngineFrame of the holders, the trigger overlaps (Physics), Update, the other
    /// coroutines, LateUpdate, the cameras' OnRenderImage, OnGUI, WaitForEndOfFrame coroutines,
    /// then the pending Destroy calls. Run(maxFrames) steps until maxFrames or Application.Quit,
    /// then sends OnApplicationQuit. Reset() forgets everything.
    /// </summary>
    public static class FrameLoop
    {
        private static bool s_QuitSent;

        /// <summary>Unscaled seconds per frame (1/30 by default).</summary>
        public static float DeltaTime { get; set; } = 1f / 30f;

        /// <summary>Whether Debug writes to standard output (the log callback is called either way).</summary>
        public static bool LogToConsole { get; set; } = true;

        public static bool QuitRequested
        {
            get { return Application.s_QuitRequested; }
        }

        public static RuntimePlatform Platform
        {
            get { return Application.s_Platform; }
            set { Application.s_Platform = value; }
        }

        public static SystemLanguage SystemLanguage
        {
            get { return Application.s_SystemLanguage; }
            set { Application.s_SystemLanguage = value; }
        }

        public static bool IsEditor
        {
            get { return Application.s_IsEditor; }
            set { Application.s_IsEditor = value; }
        }

        /// <summary>Overrides the environment; null keeps the environment or default value.</summary>
        public static void SetPaths(string dataPath, string persistentDataPath = null, string streamingAssetsPath = null)
        {
            Application.s_DataPath = dataPath;
            Application.s_PersistentDataPath = persistentDataPath;
            Application.s_StreamingAssetsPath = streamingAssetsPath;
        }

        /// <summary>The level names of the build (levelCount, indices); the first is the loaded one.</summary>
        public static void SetLevels(params string[] names)
        {
            Application.s_Levels.Clear();
            Application.s_Levels.AddRange(names ?? new string[0]);
            Application.s_LoadedLevelName = Application.s_Levels.Count > 0 ? Application.s_Levels[0] : "";
            Application.s_LoadedLevel = 0;
        }

        /// <summary>
        /// Opens a level before the start scene's scripts run, as the editor opens a scene: its
        /// scene description is loaded and it is the loaded level.
        /// </summary>
        public static void OpenLevel(string name)
        {
            SceneRegistry.LoadLevel(name, Math.Max(0, Application.s_Levels.IndexOf(name)));
        }

        public static void Step()
        {
            Coroutine.s_Phase = Coroutine.Phase.Fixed;
            Input.BeginFrame();
            Time.Advance(DeltaTime);
            Graphics.BeginFrame();
            AsyncOperation.TickAll();
            SceneRegistry.RunStarts();
            Coroutine.RunPhase(Coroutine.Phase.Fixed);
            foreach (Component c in SceneRegistry.ActiveComponents())
            {
                Behaviour b = c as Behaviour;
                if (c.m_Destroyed || (b != null && !b.m_Enabled) || !c.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                try
                {
                    c.EngineFrame(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            Physics.StepTriggers();
            SceneRegistry.SendToScripts(SceneRegistry.ActiveComponents(), "Update", true);
            Coroutine.RunPhase(Coroutine.Phase.Update);
            SceneRegistry.SendToScripts(SceneRegistry.ActiveComponents(), "LateUpdate", true);
            Camera.RenderImageEffects();
            Event.current = new Event { keyCode = Input.FirstKeyDown() };
            SceneRegistry.SendToScripts(SceneRegistry.ActiveComponents(), "OnGUI", true);
            Event.current = null;
            Coroutine.RunPhase(Coroutine.Phase.EndOfFrame);
            SceneRegistry.RunDestroyQueue();
            Coroutine.s_Phase = Coroutine.Phase.Idle;
        }

        /// <summary>Returns the number of frames run.</summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames && !QuitRequested)
            {
                Step();
                frames++;
            }
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                var awake = new List<Component>();
                foreach (Component c in SceneRegistry.ActiveComponents())
                {
                    if (c.m_Awoken)
                    {
                        awake.Add(c);
                    }
                }
                SceneRegistry.SendToScripts(awake, "OnApplicationQuit", false);
            }
            return frames;
        }

        /// <summary>Back to the start state: no scene, time 0, no input, no quit, PlayerPrefs re-read, default settings.</summary>
        public static void Reset()
        {
            SceneRegistry.Clear();
            Coroutine.Clear();
            AsyncOperation.Clear();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Application.Reset();
            Event.current = null;
            DeltaTime = 1f / 30f;
            s_QuitSent = false;
        }
    }
}

/*
 * A debug view page that shows the MemoryData summary for the current scene. The on-screen
 * buttons, or joystick buttons 0 and 1, refresh the counts or write a dump file. On a scene change
 * the data is cleared and refreshed under the target scene id. Every entry point creates the
 * MemoryData on first use, so PrintContent shows "no data ..." until one of them runs.
 */
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    public class MemoryDebugMode : DebugMode {
        MemoryData _currentData;
        bool _refreshDown = false;
        bool _dumpDown = false;

        public override string Name {
            get { return "Memory"; }
        }

        public override string Description {
            get { return ""; }
        }

        public MemoryDebugMode(DebugView view)
            : base(view) {
        }

        public override void PrintContent() {
            if (GUILayout.Button("[A] Refresh")) {
                RefreshData();
            }
            if (GUILayout.Button("[B] Dump Data")) {
                DumpData();
            }

            if (_currentData == null) {
                GUILayout.Label("no data ...");
            } else {
                _currentData.Print();
            }
        }

        /// <summary>
        /// _refreshDown is set on press and cleared on release, so each press of button 0 triggers
        /// a single refresh.
        /// </summary>
        public override void Update() {
            if (Input.GetKeyDown(KeyCode.JoystickButton0) && !_refreshDown) {
                RefreshData();
                _refreshDown = true;
            }
            if (Input.GetKeyUp(KeyCode.JoystickButton0) && _refreshDown) {
                _refreshDown = false;
            }
            if (Input.GetKeyDown(KeyCode.JoystickButton1) && !_dumpDown) {
                DumpData();
                _dumpDown = false;
            }
            if (Input.GetKeyUp(KeyCode.JoystickButton1) && _dumpDown) {
                _dumpDown = true;
            }
        }

        /// <summary>
        /// Clear runs before RefreshData, so the first summary after a scene change shows no change
        /// column.
        /// </summary>
        public override void OnSceneChanged(SceneChangeRequest request) {
            base.OnSceneChanged(request);
            if (_currentData == null) {
                _currentData = new MemoryData();
            }
            _currentData.Clear();
            _currentData.RefreshData(request.TargetSceneId);
        }

        void RefreshData() {
            if (_currentData == null) {
                _currentData = new MemoryData();
            }
            _currentData.RefreshData(GetSceneName());
        }

        void DumpData() {
            if (_currentData == null) {
                _currentData = new MemoryData();
            }

            // An empty path makes MemoryData write "<scene>.log" relative to the working
            // directory, not to GetDumpPath.
            _currentData.DumpData(GetSceneName(), "");
        }

        /// <summary>
        /// Prefers Unity's loaded level name. If that is empty it asks the game state for the
        /// current scene id when the application and context exist, and otherwise returns
        /// "UNKNOWN".
        /// </summary>
        string GetSceneName() {
            if (!string.IsNullOrEmpty(Application.loadedLevelName)) {
                return Application.loadedLevelName;
            }

            if (View.Application != null && View.Application.GameContext != null) {
                return View.Application.GameContext.GameState.GetCurrentSceneId();
            }

            return "UNKNOWN";
        }
    }
}

/*
 * Debug-view page that starts a benchmark run and shows its elapsed time. A run starts from one of
 * the two menu options or, during construction, from a command-line switch. Each run creates a
 * BenchmarkData, subscribes OnBenchmarkFinished and hands it the view and the platform settings.
 * While a run is active the page shows status labels instead of the options. In endless mode the
 * finish handler starts the next run at once, and the stopwatch keeps counting across runs.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Debug view mode for benchmarking.
    /// </summary>
    public class BenchmarkMode : DebugMode
    {
        #region members

        /// <summary>
        /// Guards RunBenchmark so at most one run is active; only OnBenchmarkFinished clears it.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Its elapsed time is what Description displays.
        /// </summary>
        private System.Diagnostics.Stopwatch _duration = new System.Diagnostics.Stopwatch();
        private OptionsCollection _options;
        private string _chapterString;
        private string _sceneString;
        private string _completedScenes;
        private string _workingString = "loading ...";
        
        /// <summary>
        /// If true, the RenderBenchmark is executed indefinitely.
        /// </summary>
        private bool _endless;

        #endregion

        #region construction

        public BenchmarkMode(DebugView view) : base(view)
        {
            _options = new OptionsCollection();
            // Each option sets _endless before starting, so the choice also decides whether
            // finished runs restart.
            _options.AddOption("Run Benchmark", () => { this._endless = false; RunBenchmark(); });
            _options.AddOption("Run Endless Benchmark", () => { this._endless = true; RunBenchmark(); });

            // Called here so a command-line switch starts a run as soon as the debug view builds
            // this mode.
            AutoStart();
        }

        public override string Name { get { return "Benchmark"; } }

        public override string Description
        {
            get
            {
                TimeSpan t = _duration.Elapsed;
                // For example, 1 h 2 min 3.045 s of elapsed time formats as "01:02:03:045".
                return t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00") + ":" + t.Milliseconds.ToString("000");
            }
        }

        #endregion

        #region custom logic

        /// <summary>
        /// Debug screen for the BenchMarkManager
        /// </summary>
        public override void PrintContent()
        {
            if (_isRunning)
            {
                GUILayout.Label(_workingString);
                GUILayout.Label(" -- ");
                GUILayout.Label(_chapterString);
                GUILayout.Label(_sceneString);
                // Guard before reading CurrentStatus from the scene manager.
                if(this.View.Application.SceneManager != null)
                    GUILayout.Label("SceneManager: " + this.View.Application.SceneManager.CurrentStatus.ToString());

                GUILayout.Label(" -- ");
                GUILayout.Label(_completedScenes);
            }
            else
            {
                _options.PrintContent();
            }
        }

        /// <summary>
        /// Update RenderBenchmark logic.
        /// </summary>
        public override void Update()
        {
            _options.Update();
        }

        /// <summary>
        /// Check if benchmark should automatically start
        /// </summary>
        private void AutoStart()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if(null != args)
            {
                foreach(string arg in args)
                {
                    // Arguments are checked in command-line order, and only the first matching
                    // switch starts a run.
                    if(arg == "--benchmark")
                    {
                        RunBenchmark();
                        return;
                    }
                    if (arg == "--benchmarkRestricted")
                    {
                        RunBenchmark(true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Starts benchmark manager.
        /// </summary>
        private void RunBenchmark(bool restricted)
        {
            if (!_isRunning)
            {
                _isRunning = true;
                // In endless mode the stopwatch is not reset, so Description shows the total time
                // over all repeated runs.
                if (!_endless)
                {
                    _duration.Reset();
                }
                // Start has no effect on a stopwatch that is already running.
                _duration.Start();
                var benchmarkManager = new BenchmarkData();
                //registering of EventHandling method.
                benchmarkManager.OnBenchmarkFinished += OnBenchmarkFinished;
                benchmarkManager.RunBenchmark(this.View, BenchmarkSettingsFactory.BuildSettingsForCurrentPlatform());
            }
        }

        private void RunBenchmark()
        {
            RunBenchmark(false);
        }

        /// <summary>
        /// Handles event when a benchmark is finished.
        /// </summary>
        /// <param name="data">Datapackage of finished benchmark.</param>
        public void OnBenchmarkFinished(BenchmarkData data)
        {
            Debug.Log("Render Benchmark data " + data + " in " + data.Path);

            // Must be cleared before the restart below, because RunBenchmark does nothing while
            // _isRunning is set.
            _isRunning = false;

            if(_endless)
            {
                RunBenchmark();
            }
        }

        #endregion
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Sequence;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Support
{
    /// <summary>
    /// The game as the host plays it: the start scene's GameObject with Starter on the engine
    /// stand-in, over the data stand-in, started once for the tests of the "Game" collection.
    /// The log is kept for the tests to read.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public GameRun()
        {
            FrameLoop.Reset();
            string user = Path.Combine(Path.GetTempPath(), "galsania-tests-" + Guid.NewGuid().ToString("N"));
            FrameLoop.SetPaths(Repository.Data, user, Repository.Data);
            Console.SetOut(_log);

            GameObject scene = new GameObject("Starter");
            scene.SetActive(false);
            Starter starter = scene.AddComponent<Starter>();
            starter.startMode = ApplicationState.Splash;
            starter.loadLogic = false;
            scene.SetActive(true);
        }

        public AbstractGameApplication Application
        {
            get { return AbstractGameApplication.Instance; }
        }

        public string Log
        {
            get { return _log.ToString(); }
        }

        /// <summary>
        /// Steps frames until the condition holds; the game also waits on the clock, so the limit
        /// is in seconds.
        /// </summary>
        public void StepUntil(Func<bool> condition, double seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "the game did not get there in time; log:\n" + Log);
                FrameLoop.Step();
            }
        }

        public void UntilMainMenu()
        {
            StepUntil(() => Application != null && Application.ApplicationState == ApplicationState.MainMenu);
        }

        /// <summary>
        /// Stops the running game back to the main menu, where each test leaves the game.
        /// </summary>
        public void StopToMainMenu()
        {
            Application.StopGame(true, ApplicationState.MainMenu);
            StepUntil(() => Application.ApplicationState == ApplicationState.MainMenu && Application.GameContext == null);
        }

        /// <summary>
        /// Loads a chapter of episode_1 as StartChapterAsync loads it, and hides the busy view as it does.
        /// </summary>
        public void LoadChapter(string chapter = "chapter_1")
        {
            var loader = Application.ChapterLoader;
            Application.LoadingScreenView.SetTargetedChapter(chapter);
            Application.BusyView.SetTargetedChapter(chapter);
            Application.RunAsync(loader.LoadChapterAsync("episode_1", chapter));
            StepUntil(() => loader.LoadedChapter != null && loader.LoadedChapter.ChapterName == chapter && loader.LoadedChapter.Pools != null);
            Application.BusyView.Hide(GalsaNia.UnityPlugins.Game.View.BusyView.Cause.LoadingChapter);
        }

        /// <summary>
        /// A sequence from its XML form, its actions built by the application's action factory as
        /// the chapter's sequences are.
        /// </summary>
        public ActionSequence Sequence(string xml)
        {
            var factory = new UnitySequenceActionFactory(Application);
            factory.Initialize(StateChartPool.DataBindingFactory);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return ActionSequence.FromXml(doc.DocumentElement, factory);
        }

        /// <summary>
        /// Presses a key for one frame.
        /// </summary>
        public void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            FrameLoop.Step();
            Input.SetKey(key, false);
            FrameLoop.Step();
        }

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameRun>
    {
    }
}

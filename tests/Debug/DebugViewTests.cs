/*
 * Builds a DebugView under the application's generated object and checks that, at the reported
 * debug level None, the F12 and Shift+D keys leave it disabled. A second test plays a one-fade
 * sequence in a fresh context and checks the text that the sequence debug page makes of it.
 */
using System.IO;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.DebugView;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Debug
{
    [Collection("Game")]
    public class DebugViewTests
    {
        private readonly GameRun _game;

        public DebugViewTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        /// <summary>
        /// The view as AppPostInit builds it; its pages and keys follow the level the
        /// application reports, which on this edition is None.
        /// </summary>
        [Fact]
        public void AtThisEditionsLevelTheDebugKeysDoNotOpenTheView()
        {
            AbstractGameApplication app = _game.Application;
            Assert.Equal(DebugLevel.None, app.GetDebugLevel());
            GameObject go = new GameObject("debug");
            go.transform.parent = app.GeneratedGameObject.transform;
            DebugView view = go.AddComponent<DebugView>();
            view.SetApplication(app);
            try
            {
                // One frame lets the new component start; the log line shows that it did.
                FrameLoop.Step();
                Assert.Contains("Created debug view", _game.Log);

                _game.Press(KeyCode.F12);
                Input.SetKey(KeyCode.LeftShift, true);
                _game.Press(KeyCode.D);
                Input.SetKey(KeyCode.LeftShift, false);
                Assert.False(view.Enabled);
            }
            finally
            {
                // Destroys the view and steps a frame so that later tests in the shared game no
                // longer find it.
                Object.Destroy(go);
                FrameLoop.Step();
            }
        }

        [Fact]
        public void TheSequencePageDumpsAPlayingSequence()
        {
            ActionSequence seq = _game.Sequence("<sequence id='seq_dump'><action type='Fade' id='wait' targetcolor='0 0 0 1' time='5'/></sequence>");
            var context = new UnityGameContext(_game.Application);
            context.SequencePlayer.PlaySequence(seq);
            // The player is advanced 10 ms into a 5 s fade, so the action named wait is still
            // active when it is dumped.
            context.SequencePlayer.Update(10);

            string dump = SequenceDebugMode.GetSequenceInfoString(context.SequencePlayer.PlayingSequences.Single());
            Assert.StartsWith("seq_dump", dump);
            Assert.Contains("Active:", dump);
            Assert.Contains("(wait)", dump);
        }
    }
}

/*
 * Holds Ctrl and Alt, presses S in the main menu of the shared game, and checks that exactly one
 * new folder appears under the user path's snapshots folder, holding a version.log that names
 * episode_1.
 */
using System.IO;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Debug
{
    [Collection("Game")]
    public class DebugKeysTests
    {
        private readonly GameRun _game;

        public DebugKeysTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        [Fact]
        public void CtrlAltSWritesASnapshotFolder()
        {
            string snapshots = Path.Combine(_game.Application.GetUserPath(), "snapshots");
            // Counts the folders already present, so the test holds when earlier runs left
            // snapshots behind; a missing snapshots folder counts as zero.
            int before = Directory.Exists(snapshots) ? Directory.GetDirectories(snapshots).Length : 0;

            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.LeftAlt, true);
            _game.Press(KeyCode.S);
            Input.SetKey(KeyCode.LeftControl, false);
            Input.SetKey(KeyCode.LeftAlt, false);
            FrameLoop.Step();

            string[] folders = Directory.GetDirectories(snapshots);
            Assert.Equal(before + 1, folders.Length);
            Assert.Contains("episode_1", File.ReadAllText(Path.Combine(folders[folders.Length - 1], "version.log")));
        }
    }
}

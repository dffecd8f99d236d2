/*
 * Checks two ways of starting. The shared game starts from its start scene and reaches the main
 * menu through the Splash and Start states. A separate player process, opened on scene_start with
 * chapter_1, plays the chapter and uses the door from scripted input.
 */
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GameApplications;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Game
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameRun _game;

        public StartTests(GameRun game)
        {
            // Unlike the other classes, the constructor does not wait for the main menu; the first
            // test waits on its own.
            _game = game;
        }

        [Fact]
        public void TheStartSceneReachesTheMainMenu()
        {
            _game.UntilMainMenu();

            Assert.IsType<WiiUGameApplication>(_game.Application);
            Assert.Contains("Inizialized", _game.Log);
            Assert.Contains("Splash -> Start", _game.Log);
            Assert.Contains("Start -> MainMenu", _game.Log);
        }

        [Fact]
        public void ADirectChapterStartPlaysTheChapterInTheOpenedLevel()
        {
            string user = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galsania-direct-" + System.Guid.NewGuid().ToString("N"));
            // Uses a fresh user folder and scripted accept presses at frames 120, 180 and 240,
            // with a quit at 290, all within the 300 frames.
            string output = PlayerProcess.Run("--data", Repository.Data, "--streaming", System.IO.Path.Combine(Repository.Data, "episode_1"), "--user", user,
                "--level", "scene_start", "--chapter", "chapter_1", "--frames", "300", "--input", "120:key:Joystick2Button2;180:key:Joystick2Button2;240:key:Joystick2Button2;290:quit");

            Assert.Contains("scene change requested from '' to 'scene_start'", output);
            Assert.Contains("Loading -> Ingame", output);
            // The avatar's controller picking has the door under it: accept uses it.
            Assert.Contains("sc_door: item.Use", output);
        }
    }
}

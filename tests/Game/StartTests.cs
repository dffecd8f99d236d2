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
    }
}

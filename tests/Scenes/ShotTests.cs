/*
 * Pushes the stick to walk the avatar in scene_yard until a shot change trigger fires. It then
 * checks that CameraManager's ShotChanged event, its current camera and the game state all move
 * from the default shot to far.
 */
using GalsaNia.Tests.Support;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Scenes
{
    [Collection("Game")]
    public class ShotTests
    {
        private readonly GameRun _game;

        public ShotTests(GameRun game)
        {
            _game = game;
        }

        [Fact]
        public void TheAvatarEnteringAShotChangeTriggerSwitchesTheShot()
        {
            Ingame.Start(_game, "scene_yard");
            var app = _game.Application;
            try
            {
                string switched = null;
                // The handler records the new shot's name, so the wait below ends on the first
                // shot change.
                GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager.ShotChangedEventHandler onShot = shot => switched = shot.ShotName;
                app.CameraManager.ShotChanged += onShot;
                Assert.Equal("default", app.CameraManager.CurrentCamera.ShotName);

                // The stick walks the avatar away from the camera into the trigger, and the
                // engine's physics step sends OnTriggerEnter.
                Input.SetAxis("Axis 1 2", 1f);
                _game.StepUntil(() => switched != null);
                Input.SetAxis("Axis 1 2", 0f);
                // The avatar ending beyond z = 4 shows that walking, not anything else, led to the
                // switch.
                Assert.True(app.SceneManager.GetAvatarCharacter().Position.z > 4f);

                Assert.Equal("far", app.CameraManager.CurrentCamera.ShotName);
                Assert.Equal("far", switched);
                Assert.Equal("far", app.GameContext.GameState.GetCurrentShot());
                app.CameraManager.ShotChanged -= onShot;
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }
    }
}

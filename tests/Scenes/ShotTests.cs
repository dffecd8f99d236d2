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
                GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager.ShotChangedEventHandler onShot = shot => switched = shot.ShotName;
                app.CameraManager.ShotChanged += onShot;
                Assert.Equal("default", app.CameraManager.CurrentCamera.ShotName);

                // The engine sends OnTriggerEnter when the avatar's collider enters the trigger.
                GameObject trigger = GameObject.Find("Trigger_far");
                Collider avatar = app.SceneManager.GetAvatarCharacter().GameObject.GetComponent<Collider>();
                trigger.GetComponent<GalsaNia.UnityPlugins.Game.Behaviours.Trigger.ShotChangeTrigger>().OnTriggerEnter(avatar);
                FrameLoop.Step();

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

using GalsaNia.Tests.Support;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Scenes
{
    [Collection("Game")]
    public class WalkTests
    {
        private readonly GameRun _game;

        public WalkTests(GameRun game)
        {
            _game = game;
        }

        [Fact]
        public void AGroundPointMakesTheAvatarStartWalkingThereAlongAPath()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                // The ground point under the screen's centre, as the mouse picking finds it.
                Camera camera = app.CameraManager.CurrentCamera.Camera;
                RaycastHit hit;
                Assert.True(Physics.Raycast(camera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 4f, 0)), out hit));
                Assert.Equal("Ground", hit.collider.gameObject.name);

                var hero = app.SceneManager.GetAvatarCharacter();
                int at = _game.Log.Length;
                Vector3 start = hero.Position;
                app.GameControl.MoveAvatarCloseTo(hit.point);
                FrameLoop.Step();
                Assert.True(app.GameControl.IsAvatarMoving());

                // The path steering asks the Mecanim wrapper to start walking. The engine's root
                // motion then carries the avatar; the stand-in Animator has none, so the walk
                // itself is not followed here.
                FrameLoop.Step();
                Assert.True(hero.GameObject.GetComponent<Animator>().GetBool("StartWalk"));
                Assert.DoesNotContain("NullReferenceException", _game.Log.Substring(at));
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }
    }
}

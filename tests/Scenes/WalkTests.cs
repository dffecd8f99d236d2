/*
 * Each test starts a new game with Ingame.Start, moves the avatar through the game's own control
 * or sequence player, and steps frames until the motion has ended. It then checks where the avatar
 * stands, how it faces and which animator state it is in. Distances are measured on the ground
 * plane through Flat and Flat3, so height differences do not count. Ingame.Leave runs in a finally
 * block, so the shared "Game" run is back at the main menu for the next test even when an
 * assertion throws.
 */
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Scenes
{
    [Collection("Game")]
    public class WalkTests
    {
        // The path steering's stop distance (PathSteering.DEFAULT_STOP_DISTANCE); a ground click
        // adds no tolerance to it.
        private const float StopDistance = 0.4f;

        private readonly GameRun _game;

        public WalkTests(GameRun game)
        {
            _game = game;
        }

        [Fact]
        public void AGroundPointMakesTheAvatarWalkThereAlongAPathAndStop()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                // A ground point behind the avatar's right, as the mouse picking finds it.
                Camera camera = app.CameraManager.CurrentCamera.Camera;
                RaycastHit hit;
                Assert.True(Physics.Raycast(camera.ScreenPointToRay(new Vector3(Screen.width * 0.9f, Screen.height * 0.05f, 0)), out hit));
                Assert.Equal("Ground", hit.collider.gameObject.name);

                var hero = app.SceneManager.GetAvatarCharacter();
                var avatar = hero.GameObject.GetComponent<AvatarController>();
                var animator = hero.GameObject.GetComponent<Animator>();
                // The log's current length is recorded, so that the final check reads only what
                // was logged during this walk.
                int at = _game.Log.Length;
                Vector3 start = hero.Position;
                // The target must be over 3 m away on the ground, so that the walk is long enough
                // for the Move state and the off-path measure to mean something.
                Assert.True(Flat(hit.point - start) > 3f);
                app.GameControl.MoveAvatarCloseTo(hit.point);
                // One frame runs before the moving check, so the move request has been processed
                // when IsAvatarMoving is read.
                FrameLoop.Step();
                Assert.True(app.GameControl.IsAvatarMoving());

                // The Mecanim wrapper starts the walk; the Animator's root motion carries the
                // avatar along the (straight) path, which it never leaves by more than the
                // steering's off-path slow-down range, and stops it near the point.
                bool walked = false;
                float offPath = 0f;
                Vector3 line = Flat3(hit.point - start).normalized;
                _game.StepUntil(() =>
                {
                    // The flag is sticky (|=) because the Move state is seen only while walking,
                    // and the wait ends in Idle.
                    walked |= animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Move");
                    Vector3 d = Flat3(hero.Position - start);
                    // This is the distance from the straight path: d minus its projection onto the
                    // unit direction. For example, line (1,0,0) and d (2,0,0.3) give projection
                    // (2,0,0) and an offset of 0.3.
                    offPath = Mathf.Max(offPath, (d - line * Vector3.Dot(d, line)).magnitude);
                    // The wait ends only when the control reports no movement and the controller's
                    // motion state is Idle.
                    return !app.GameControl.IsAvatarMoving() && avatar.GetMotionState() == MotionState.Idle;
                });
                Assert.True(walked);
                Assert.True(offPath < 0.6f, "off the path by " + offPath);
                Assert.True(Flat(hero.Position - hit.point) <= StopDistance, "stopped " + Flat(hero.Position - hit.point) + " m away");
                Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Idle"));

                // Standing, it stays where it stopped.
                Vector3 stopped = hero.Position;
                for (int i = 0; i < 30; i++)
                {
                    FrameLoop.Step();
                }
                // Exact equality is required, so any drift while standing fails the test.
                Assert.Equal(stopped, hero.Position);
                Assert.DoesNotContain("NullReferenceException", _game.Log.Substring(at));
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }

        [Fact]
        public void ASequenceWalksTheAvatarOntoARotatedSpotAndEndsThere()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                var hero = app.SceneManager.GetAvatarCharacter();
                Transform spot = GameObject.Find("spot_turn").transform;
                var player = app.GameContext.SequencePlayer;
                app.ChapterLoader.LoadedChapter.ExportedFunctions.PlaySequence("seq_walk_spot");
                // One frame runs before IsActive is checked, so the sequence has started.
                FrameLoop.Step();
                Assert.True(player.IsActive);

                // The walk's stop leaves the avatar turned away from the spot: a stand turn ends it.
                _game.StepUntil(() => !player.IsActive);
                // The sequence's end must be within 0.15 m of the spot, which is tighter than the
                // StopDistance a ground click gets, and within 15 degrees of the spot's rotation.
                Assert.True(Flat(hero.Position - spot.position) <= 0.15f, Flat(hero.Position - spot.position) + " m off");
                Assert.True(Quaternion.Angle(hero.GameObject.transform.rotation, spot.rotation) <= 15f);

                // A later walk still starts and ends.
                app.GameControl.MoveAvatarCloseTo(new Vector3(-2f, 0f, -2f));
                FrameLoop.Step();
                _game.StepUntil(() => !app.GameControl.IsAvatarMoving() && hero.GameObject.GetComponent<AvatarController>().GetMotionState() == MotionState.Idle);
                Assert.True(Flat(hero.Position - new Vector3(-2f, 0f, -2f)) <= StopDistance);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }

        /// <summary>
        /// The height is dropped, so (3,1,4) becomes (3,0,4) and Flat of it gives 5.
        /// </summary>
        private static Vector3 Flat3(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        private static float Flat(Vector3 v)
        {
            return Flat3(v).magnitude;
        }
    }
}

/*
 * Each test enters the running game, starts a sequence either by id through the loaded chapter or
 * from inline XML, then steps frames and checks what the engine did: image effect values on the
 * camera, a sound playing at the animated object, or the sequence player going idle. Every test
 * calls Ingame.Leave in a finally block, so the shared game is left even when an assertion fails.
 */
using System.Linq;
using GalsaNia.Tests.Scenes;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    /// <summary>
    /// What the engine does for a sequence's actions each frame in the running game: the camera's
    /// image effects render, and a playing clip sends its events.
    /// </summary>
    [Collection("Game")]
    public class SequenceEffectsInGameTests
    {
        private readonly GameRun _game;

        /// <summary>
        /// The same GameRun is handed to every test of the "Game" collection, which is why each
        /// test has to leave the game afterwards.
        /// </summary>
        public SequenceEffectsInGameTests(GameRun game)
        {
            _game = game;
        }

        [Fact]
        public void ASequencesDreamAndDepthOfFieldTweenOnTheCameraAndTheSequenceEnds()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                var player = app.GameContext.SequencePlayer;
                app.ChapterLoader.LoadedChapter.ExportedFunctions.PlaySequence("seq_dream_dof");
                // Eight frames run the tweens only partway, so the distortion factor must sit
                // between 1 and 9, short of the final 10 checked further down.
                for (int i = 0; i < 8; i++)
                {
                    FrameLoop.Step();
                }

                // The scene camera's ImageEffects renders each frame and so advances the tweens.
                DreamEffect dream = app.EffectManager.RetrieveEffects().OfType<DreamEffect>().Single();
                Assert.InRange(dream.distortionFactor, 1f, 9f);
                // Steps frames until the sequence player goes idle, with 10 as the limit; once it
                // is idle, the tweens must have reached their end values of distortion 10 and
                // aperture 2.
                _game.StepUntil(() => !player.IsActive, 10);
                DepthOfFieldScatter dof = app.EffectManager.RetrieveEffects().OfType<DepthOfFieldScatter>().Single();
                Assert.Equal(10f, dream.distortionFactor);
                Assert.Equal(2f, dof.aperture);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }

        [Fact]
        public void AClipsSfxEventPlaysItsSoundAtTheAnimatedObject()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                Transform shutter = GameObject.Find("prop_shutter").transform;
                app.ChapterLoader.LoadedChapter.ExportedFunctions.PlaySequence("seq_shutter");

                // The clip's "sfx" event (at 0.25 s) plays the scene's sound at the object.
                _game.StepUntil(() => Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == "page" && s.isPlaying && s.transform.parent == shutter), 5);
                _game.StepUntil(() => !app.GameContext.SequencePlayer.IsActive, 5);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }

        [Fact]
        public void AnAttachOfASceneObjectTheSceneDoesNotHoldEndsAtOnce()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                // The scene has no object called item_missing, so the attach is expected to end at
                // once instead of running for its 0.5 s transition.
                app.GameContext.SequencePlayer.PlaySequence(_game.Sequence("<sequence id='seq_attach'><action type='AttachTween' sceneobjectid='item_missing' attachmentid='prop_shutter' transitionduration='0.5'/></sequence>"));
                for (int i = 0; i < 3; i++)
                {
                    FrameLoop.Step();
                }
                // Three frames are enough for the player to go idle here.
                Assert.False(app.GameContext.SequencePlayer.IsActive);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }
    }
}

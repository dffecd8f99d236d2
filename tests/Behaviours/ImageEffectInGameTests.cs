using System.Linq;
using GalsaNia.Tests.Scenes;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    [Collection("Game")]
    public class ImageEffectInGameTests
    {
        private readonly GameRun _game;

        public ImageEffectInGameTests(GameRun game)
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
                for (int i = 0; i < 8; i++)
                {
                    FrameLoop.Step();
                }

                // The scene camera's ImageEffects renders each frame and so advances the tweens.
                DreamEffect dream = app.EffectManager.RetrieveEffects().OfType<DreamEffect>().Single();
                Assert.InRange(dream.distortionFactor, 1f, 9f);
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
    }
}

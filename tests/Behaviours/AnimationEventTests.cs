using System.Linq;
using GalsaNia.Tests.Scenes;
using GalsaNia.Tests.Support;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    [Collection("Game")]
    public class AnimationEventTests
    {
        private readonly GameRun _game;

        public AnimationEventTests(GameRun game)
        {
            _game = game;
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
    }
}

/*
 * Fades the GUI curtain to opaque red and then back to transparent, checking the callback result,
 * the target state and whether the curtain counts as down.
 */
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class CurtainTests
    {
        private readonly GameRun _game;

        public CurtainTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void TheCurtainFadesToItsColorAndReports()
        {
            Curtain curtain = _game.Application.GuiSystem.Curtain;
            var results = new System.Collections.Generic.List<Curtain.FadeActionResult>();
            curtain.Fade(new Color(1, 0, 0, 1), 0.2f, r => results.Add(r));
            // IsFading is already true when Fade returns, before any frame has run.
            Assert.True(curtain.IsFading);
            _game.StepUntil(() => results.Count > 0, 5);
            Assert.Equal(new[] { Curtain.FadeActionResult.Success }, results);
            // A fade to an opaque color leaves the curtain down; the transparent fade below raises
            // it again.
            Assert.Equal(Curtain.State.Down, curtain.TargetState);
            Assert.True(curtain.IsDown);

            curtain.Fade(new Color(1, 0, 0, 0), 0.2f, r => results.Add(r));
            _game.StepUntil(() => results.Count > 1, 5);
            Assert.False(curtain.IsDown);
            GuiSteps.WaitIdle(_game);
        }
    }
}

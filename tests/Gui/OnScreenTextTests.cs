/*
 * A sequence's on-screen texts are shown by playing it. A save and reload of the chapter then
 * checks which texts survive. The plain text must vanish when its action ends, and the persistent
 * one must stay and come back after the chapter restarts from a copied game state.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class OnScreenTextTests
    {
        private readonly GameRun _game;

        public OnScreenTextTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToIngame(_game);
        }

        [Fact]
        public void AnOnScreenTextIsShownAndAPersistentOneComesBackAfterALoad()
        {
            var view = _game.Application.InGameViewManager.OnScreenTextView;
            var texts = GuiSteps.Field<Dictionary<string, AbstractGuiElement>>(view, "_texts");
            // Both actions are short (0.2), and only the second is marked persistent.
            var seq = _game.Sequence("<sequence id='seq_texts'>" +
                "<action type='OnScreenText' text='txt_ask' x='0.5' y='0.2' duration='0.2'/>" +
                "<action type='OnScreenText' text='txt_bye' x='0.5' y='0.8' duration='0.2' persistent='true'/>" +
                "</sequence>");
            _game.Application.GameContext.SequencePlayer.PlaySequence(seq);
            _game.StepUntil(() => texts.ContainsKey("txt_ask"), 10);
            var label = Assert.IsType<Label>(texts["txt_ask"]);
            Assert.Equal("How are you?", label.Text);
            _game.StepUntil(() => !_game.Application.GameContext.SequencePlayer.IsActive, 10);
            // The plain text went with its action; the persistent one stays.
            Assert.Equal(new[] { "txt_bye" }, texts.Keys);

            // A copy of the current state acts as the save that the restart loads from.
            var saved = _game.Application.GameContext.CopyGameState();
            _game.Application.StartChapter("episode_1", "chapter_1", GameState.Create(saved, null), null, null);
            // The run first waits until the reload has started (a loading scene or a lowered
            // curtain), so the next wait cannot pass on the state from before the reload.
            _game.StepUntil(() => _game.Application.SceneManager.IsLoading || _game.Application.GuiSystem.Curtain.IsDown, 10);
            _game.StepUntil(() => _game.Application.ApplicationState == GalsaNia.UnityPlugins.Game.ApplicationState.Ingame
                && _game.Application.GameControl != null && !_game.Application.SceneManager.IsLoading
                && !_game.Application.GuiSystem.Curtain.IsDown, 10);

            // The field is read again because the reload may have put a new dictionary in the
            // view.
            texts = GuiSteps.Field<Dictionary<string, AbstractGuiElement>>(view, "_texts");
            Assert.Equal(new[] { "txt_bye" }, texts.Keys);
            // The restored text is the localised line of txt_bye, not only its key.
            Assert.Equal("Goodbye.", ((Label)texts["txt_bye"]).Text);
            GuiSteps.ToMainMenu(_game);
        }
    }
}

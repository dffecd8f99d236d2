using System.Collections.Generic;
using GalsaNia.Game.Core.Assets.Pools;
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
            var text = PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById("txt_ask");
            view.Add(text.Id, text, 0.5f, 0.2f, string.Empty);
            var label = Assert.IsType<Label>(texts["txt_ask"]);
            Assert.Equal("How are you?", label.Text);
            Assert.Equal("OnScreenTextView/Label(txt_ask)", label.Name);
            view.Remove("txt_ask");
            Assert.Empty(texts);

            _game.Application.GameContext.GameState.AddPersistentOnScreenText("txt_bye", 0.5f, 0.8f);
            var saved = _game.Application.GameContext.CopyGameState();
            _game.Application.StartChapter("episode_1", "chapter_1", GameState.Create(saved, null), null, null);
            _game.StepUntil(() => _game.Application.SceneManager.IsLoading || _game.Application.GuiSystem.Curtain.IsDown, 10);
            _game.StepUntil(() => _game.Application.ApplicationState == GalsaNia.UnityPlugins.Game.ApplicationState.Ingame
                && _game.Application.GameControl != null && !_game.Application.SceneManager.IsLoading
                && !_game.Application.GuiSystem.Curtain.IsDown, 10);

            texts = GuiSteps.Field<Dictionary<string, AbstractGuiElement>>(view, "_texts");
            Assert.Equal(new[] { "txt_bye" }, texts.Keys);
            Assert.Equal("Goodbye.", ((Label)texts["txt_bye"]).Text);
            GuiSteps.ToMainMenu(_game);
        }
    }
}

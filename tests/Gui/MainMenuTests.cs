/*
 * The main menu's book pages are checked on the shared game run. One test checks which entries
 * exist and that New leads through Loading into the first scene. The other changes the effect
 * volume on the Settings page and shows that the change reaches the config only when Apply is
 * chosen. An accept is pressed after New only when an autosave exists, because only then does an
 * overwrite notice appear.
 */
using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class MainMenuTests
    {
        private readonly GameRun _game;

        public MainMenuTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void TheMainMenuOffersItsEntriesAndNewStartsTheEpisode()
        {
            var main = _game.Application.BookMenuViewManager.Main;
            // This edition: Continue, New Game, Credits, Settings; no Load, no Quit.
            Assert.Equal("New Game", GuiSteps.Field<LabelButton>(main, "_new").Text);
            Assert.NotNull(GuiSteps.Field<LabelButton>(main, "_credits"));
            Assert.NotNull(GuiSteps.Field<LabelButton>(main, "_settings"));
            // Field yields null here, so these entries are never created in this menu.
            Assert.Null(GuiSteps.Field<LabelButton>(main, "_load"));
            Assert.Null(GuiSteps.Field<LabelButton>(main, "_quit"));
            // Something must have been drawn this frame, so the menu is on screen.
            Assert.NotEmpty(Graphics.DrawCalls);

            // New chosen as the stick does starts the episode; where a save exists, once the
            // notification that it will be overwritten is accepted.
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(main, "_new"));
            if (_game.Application.SavegameManager.HasAutosave())
            {
                GuiSteps.WaitIdle(_game);
                _game.Press(GuiSteps.Accept);
            }
            // Right after the choice, and the confirmation if there was one, the application is
            // already Loading, before any frame is stepped.
            Assert.Equal(ApplicationState.Loading, _game.Application.ApplicationState);
            _game.StepUntil(() => _game.Application.ApplicationState == ApplicationState.Ingame);
            Assert.Equal("scene_start", _game.Application.GameContext.GameState.GetCurrentSceneId());

            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void SettingsApplyStoresTheChosenSetting()
        {
            var manager = _game.Application.BookMenuViewManager;
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.Main, "_settings"));
            _game.StepUntil(() => _game.Application.BookView.CurrentView == manager.Settings && !_game.Application.BookView.IsBlocking());

            // The volume is read before the change so both later assertions can compare against
            // it.
            float before = _game.Application.Config.Data.EffectVolume;
            var spinner = GuiSteps.Field<Drawable>(manager.Settings, "_sfxvolume");
            GuiSteps.Choose(_game, spinner);
            // Choosing the spinner changes only the page's pending value; the config stays as it
            // was until Apply.
            Assert.Equal(before, _game.Application.Config.Data.EffectVolume);
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.Settings, "_apply"));

            Assert.NotEqual(before, _game.Application.Config.Data.EffectVolume);
            // Apply also leaves the Settings page for the main page.
            _game.StepUntil(() => _game.Application.BookView.CurrentView == manager.Main);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Savegame;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class LoadSaveNewGameTests
    {
        private readonly GameRun _game;

        public LoadSaveNewGameTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>Accepts the notification that has just opened (its first option).</summary>
        private void Confirm()
        {
            _game.StepUntil(() => App.NotificationView.IsActive());
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Accept);
        }

        /// <summary>
        /// With the second episode unlocked (as completing the first unlocks it), New opens the
        /// episode page, which offers both episodes; choosing the second starts it.
        /// </summary>
        [Fact]
        public void NewGameOffersTheUnlockedEpisodesAndStartsTheChosenOne()
        {
            var manager = App.BookMenuViewManager;
            GuiSteps.ToMainMenu(_game);
            App.Config.UnlockEpisode("episode_2");
            try
            {
                GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.Main, "_new"));
                _game.StepUntil(() => App.BookView.CurrentView == manager.NewGame && !App.BookView.IsBlocking());
                var episodes = GuiSteps.Field<List<LabelButton>>(manager.NewGame, "_episodes");
                Assert.Equal(new[] { "episode_1", "episode_2" }, episodes.Select(b => b.LocaKey).OrderBy(id => id));
                Assert.All(episodes, b => Assert.True(b.IsClickable()));

                var second = episodes.Single(b => b.LocaKey == "episode_2");
                Assert.Equal("Episode 2", second.Text);
                GuiSteps.Choose(_game, second);
                if (App.SavegameManager.HasAutosave())
                {
                    Confirm();
                }
                _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
                Assert.Equal("episode_2", App.GetCurrentEpisodeName());
            }
            finally
            {
                // Back to the first episode alone for the other tests.
                App.Config.Data.Unlocks.Remove("episode_2");
                App.Config.ApplyChanges(false);
            }
            _game.StopToMainMenu();
        }

        /// <summary>
        /// The in-game menu's Save writes the game into the one save slot and returns to the game;
        /// its Load, once confirmed, brings that saved state back.
        /// </summary>
        [Fact]
        public void TheIngameMenuSavesAndLoadsTheSaveSlot()
        {
            var manager = App.BookMenuViewManager;
            // With no game running nothing is written, and a save asked for says so.
            SaveOperationResult result = SaveOperationResult.Success;
            App.SavegameManager.Save("Slot", (sender, e) => result = e.Result);
            Assert.Equal(SaveOperationResult.Failed, result);
            GuiSteps.ToIngame(_game);
            App.GameContext.GlobalSystem.AddFlag("before_save");
            // Save is offered once nothing (an entry sequence, a scene change) holds saving off.
            _game.StepUntil(() => App.SavegameManager.CanSave());
            _game.Press(GuiSteps.Menu);
            _game.StepUntil(() => App.BookView.CurrentView == manager.IngameMain && !App.BookView.IsBlocking());
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.IngameMain, "_save"));
            Assert.Equal(ApplicationState.Ingame, App.ApplicationState);
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            _game.StepUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("before_save"));

            App.GameContext.GlobalSystem.AddFlag("after_save");
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Menu);
            _game.StepUntil(() => App.BookView.CurrentView == manager.IngameMain && !App.BookView.IsBlocking());
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.IngameMain, "_load"));
            Confirm();
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame && App.GameContext != null && App.GameContext.GlobalSystem.HasFlag("before_save"));
            Assert.False(App.GameContext.GlobalSystem.HasFlag("after_save"));

            _game.StopToMainMenu();
        }
    }
}

using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Minigames;
using GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    [Collection("Game")]
    public class DrunkenPunchInGameTests
    {
        private readonly GameRun _game;

        public DrunkenPunchInGameTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>
        /// The logic starts the punch; no click lands, so each of the five targets times out
        /// (6 s, then 1 s fading) and after the last one "done" reaches sc_mg_punch, which sets
        /// its flag and stops the minigame.
        /// </summary>
        [Fact]
        public void FiveMissedTargetsSendDoneToTheLogicWhichStopsTheMinigame()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            App.ChapterLoader.LoadedChapter.ExportedFunctions.StartMinigame("minigames_drunkenpunch");
            Assert.IsType<MgDrunkenPunch>(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));

            _game.StepUntil(() => !App.GameContext.MinigameSystem.IsActive, 120);

            Assert.True(App.GameContext.GlobalSystem.HasFlag("punch_done"));
            Assert.Null(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));
            Assert.Contains("DrunkenPunch stopped!", _game.Log);

            _game.StopToMainMenu();
        }
    }
}

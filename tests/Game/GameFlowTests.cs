using System.IO;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Game
{
    [Collection("Game")]
    public class GameFlowTests
    {
        private readonly GameRun _game;

        public GameFlowTests(GameRun game)
        {
            _game = game;
            _game.StepUntil(() => _game.Application != null && _game.Application.ApplicationState == ApplicationState.MainMenu);
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        private void ToMainMenu()
        {
            App.StopGame(true, ApplicationState.MainMenu);
            _game.StepUntil(() => App.ApplicationState == ApplicationState.MainMenu && App.GameContext == null);
        }

        /// <summary>
        /// This edition's controller picking makes the door in front of the avatar the mouse-over
        /// item; once the entry fade no longer holds input off, the accept button uses it.
        /// </summary>
        private void UseDoor()
        {
            _game.StepUntil(() => App.GameContext.MouseOverItem != null);
            Assert.Equal("item_door", App.GameContext.MouseOverItem.Id);
            _game.StepUntil(() => !App.GuiSystem.IsBlocking());
            _game.Press(KeyCode.Joystick2Button2);
            _game.StepUntil(() => App.GameContext.GlobalSystem.HasFlag("door_open"));
        }

        [Fact]
        public void ANewGamePlaysTheChapterAndTheDoorOpensOnUse()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            Assert.Equal("scene_start", App.GameContext.GameState.GetCurrentSceneId());
            Assert.False(App.GameContext.GlobalSystem.HasFlag("door_open"));

            UseDoor();
            Assert.Contains("sc_door: item.Use, door_open=true", _game.Log);

            ToMainMenu();
        }

        [Fact]
        public void ASavedGameContinuesInTheSameState()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            UseDoor();
            App.SavegameManager.Autosave();
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            _game.StepUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("door_open"));
            ToMainMenu();

            App.SavegameManager.Load(App.SavegameManager.GetSavegames().First(), null);
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("door_open"));

            ToMainMenu();
        }

        [Fact]
        public void AnEpisodeWithoutChaptersIsNotStarted()
        {
            App.StartEpisode(new GalsaNia.UnityPlugins.Game.ApplicationComponents.EpisodeInfo("episode_without_info"));
            FrameLoop.Run(5);
            Assert.Equal(ApplicationState.MainMenu, App.ApplicationState);
        }

        [Fact]
        public void ACompletedChapterWithNoneAfterItEndsInTheMainMenu()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);

            App.ChapterComplete();
            _game.StepUntil(() => App.ApplicationState == ApplicationState.MainMenu && App.GameContext == null);
        }
    }
}

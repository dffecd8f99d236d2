/*
 * Plays the shared game through its real application. It starts episode_1, uses the door with the
 * joystick accept button, autosaves and loads, and changes to a scene the build lacks. It also
 * completes chapters until the last one returns to the main menu. Progress is read from the flags,
 * the application state and the save file under the persistent data path. Each passing test leaves
 * the game in the main menu.
 */
using System.IO;
using System.Linq;
using System.Reflection;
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
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>
        /// This edition's controller picking makes the door in front of the avatar the mouse-over
        /// item; once the entry fade no longer holds input off, the accept button uses it.
        /// </summary>
        private void UseDoor()
        {
            // Waits for the picking to report any mouse-over item before checking that it is the
            // door.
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

            _game.StopToMainMenu();
        }

        [Fact]
        public void ASavedGameContinuesInTheSameState()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            UseDoor();
            // The door's logic plays a sequence that switches off the bell's rope (a sub-object).
            _game.StepUntil(() => !GameObject.Find("rope").renderer.enabled);
            App.SavegameManager.Autosave();
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            // Polls until the save file exists and its text contains door_open, which shows the
            // flag went into the save.
            _game.StepUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("door_open"));
            _game.StopToMainMenu();

            // Loads the first listed savegame; the rope check shows that sub-object visibility
            // came back along with the flags.
            App.SavegameManager.Load(App.SavegameManager.GetSavegames().First(), null);
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("door_open"));
            Assert.False(GameObject.Find("rope").renderer.enabled);

            _game.StopToMainMenu();
        }

        [Fact]
        public void AnEpisodeWithoutChaptersIsNotStarted()
        {
            App.StartEpisode(new GalsaNia.UnityPlugins.Game.ApplicationComponents.EpisodeInfo("episode_without_info"));
            // Five frames give a start request time to act; the state staying at MainMenu shows
            // that the episode did not start.
            FrameLoop.Run(5);
            Assert.Equal(ApplicationState.MainMenu, App.ApplicationState);
        }

        [Fact]
        public void AChangeToAMissingSceneEndsAndGivesBackTheInteraction()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            // The build's levels, and a chart's GoToScene naming a scene that the build does not hold.
            FrameLoop.SetLevels("scene_start", "start", "scene_yard");
            try
            {
                App.ChapterLoader.LoadedChapter.ExportedFunctions.GoToScene("scene_missing");
                // After the failed change, the scene manager must stop loading and the game
                // control must allow interaction again.
                _game.StepUntil(() => !App.SceneManager.IsLoading);
                Assert.True(App.GameControl.MayInteract());
            }
            finally
            {
                FrameLoop.SetLevels();
                _game.StopToMainMenu();
            }
        }

        private bool Offered(string episode)
        {
            // As the main menu's New Game counts the episodes it offers.
            var main = App.BookMenuViewManager.Main;
            // UpdateActiveEpisodes is not public, so it is invoked by reflection to refresh the
            // list before the list is read.
            typeof(GalsaNia.UnityPlugins.Game.View.Menu.Main.MainMenuView).GetMethod("UpdateActiveEpisodes", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
            return main.GetActiveEpisodes().Any(e => e.Id == episode);
        }

        private void CompleteChapter(string episode, string chapter)
        {
            App.ChapterComplete();
            // A chapter counts as reached only when play has resumed and the application reports
            // the expected episode and chapter names.
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame && App.GetCurrentEpisodeName() == episode && App.GetCurrentChapterName() == chapter);
        }

        [Fact]
        public void CompletedChaptersLeadToTheNextChapterAndEpisodeAndTheLastEndsInTheMainMenu()
        {
            // The second episode is locked until the first is completed.
            Assert.True(App.ChapterLoader.GetEpisodeInfo("episode_2").Locked);
            Assert.False(Offered("episode_2"));
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            // The new context's achievement system reports grants to the application's
            // Achievements object.
            Assert.Same(App.Achievements, App.GameContext.AchievementSystem.OnAchievementGranted.Target);

            // Completing chapter_1 moves play to chapter_2; its achievement is granted, but
            // episode_2 stays locked.
            CompleteChapter("episode_1", "chapter_2");
            Assert.True(App.Achievements.GetAchievementState("complete_chapter_1"));
            Assert.False(App.Config.IsUnlocked("episode_2"));

            // Completing chapter_2 unlocks episode_2 and starts its first chapter; both the unlock
            // and the episode's completion reach the save file.
            CompleteChapter("episode_2", "chapter_1");
            Assert.True(App.Config.IsUnlocked("episode_2"));
            Assert.True(Offered("episode_2"));
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            _game.StepUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("<unlock value=\"episode_2\" />"));
            Assert.Contains("complete=\"True\" episode=\"episode_2\"", File.ReadAllText(save));

            App.ChapterComplete();
            // Completing this chapter ends play in the main menu with no game context left.
            _game.StepUntil(() => App.ApplicationState == ApplicationState.MainMenu && App.GameContext == null);

            // Back to the first episode alone for the other tests.
            App.Config.Data.Unlocks.Remove("episode_2");
            App.Config.ApplyChanges(false);
        }
    }
}

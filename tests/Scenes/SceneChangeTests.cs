/*
 * Starts a game in scene_start and moves it to scene_yard through the chapter's exported
 * GoToScene. It then checks that the game state, the camera shots, the scene objects and the
 * current character's state all report the new scene. Leaving in finally returns to the main menu
 * even when an assertion fails.
 */
using System.Linq;
using GalsaNia.Tests.Support;
using Xunit;

namespace GalsaNia.Tests.Scenes
{
    [Collection("Game")]
    public class SceneChangeTests
    {
        private readonly GameRun _game;

        public SceneChangeTests(GameRun game)
        {
            _game = game;
        }

        [Fact]
        public void GoToSceneLoadsTheBuiltSceneAndIdentifiesItsObjectsAndShots()
        {
            Ingame.Start(_game);
            var app = _game.Application;
            try
            {
                app.ChapterLoader.LoadedChapter.ExportedFunctions.GoToScene("scene_yard");
                // Waiting for IsLoading to clear as well means the shots and objects checked below
                // belong to the finished load.
                _game.StepUntil(() => app.SceneManager.LoadedScene == "scene_yard" && !app.SceneManager.IsLoading);

                Assert.Equal("scene_yard", app.GameContext.GameState.GetCurrentSceneId());
                Assert.Equal(new[] { "default", "far" }, app.CameraManager.Shots.OrderBy(s => s));
                Assert.Equal("default", app.CameraManager.CurrentCamera.ShotName);
                Assert.Equal(new[] { "char_dog", "char_hero" }, app.SceneManager.GetAllObjects().Select(o => o.Identifier.AssetId).OrderBy(s => s));
                // The old scene's objects are gone with it.
                Assert.Null(app.SceneManager.GetItem("item_door"));
                Assert.Equal("scene_yard", app.GameContext.CurrentCharacter.CurrentState.CurrentScene);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }
    }
}

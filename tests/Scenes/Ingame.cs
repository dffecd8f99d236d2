using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.Tests.Scenes
{
    /// <summary>
    /// A new game of the data stand-in's chapter, started through the application as the main
    /// menu starts it, and left again for the main menu, so that each test has its own game.
    /// </summary>
    internal static class Ingame
    {
        public static void Start(GameRun game, string scene = "scene_start")
        {
            game.UntilMainMenu();
            game.Application.StartChapter("episode_1", "chapter_1", null, scene);
            game.StepUntil(() => game.Application.ApplicationState == ApplicationState.Ingame
                && !game.Application.SceneManager.IsLoading && game.Application.SceneManager.LoadedScene == scene);
        }

        public static void Leave(GameRun game)
        {
            // As the exported GameOver leaves a game.
            game.Application.UnloadGame(true);
            game.Application.SetApplicationState(ApplicationState.MainMenu);
            game.StepUntil(() => game.Application.ApplicationState == ApplicationState.MainMenu);
        }
    }
}

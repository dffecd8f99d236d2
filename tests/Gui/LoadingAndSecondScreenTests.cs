using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class LoadingAndSecondScreenTests
    {
        private readonly GameRun _game;

        public LoadingAndSecondScreenTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>The GUI meshes drawn this frame through a camera on a screen, with a texture of that name.</summary>
        private static int Drawn(string texture, Camera camera, int screen)
        {
            return Graphics.DrawCalls.Count(d => d.Camera == camera && d.Camera.targetScreenIndex == screen
                && d.Material != null && d.Material.mainTexture != null && d.Material.mainTexture.name == texture);
        }

        /// <summary>
        /// Starting episode_1 shows the loading screen with chapter_1's picture and the busy gears,
        /// "Loading" and a hint; at Ingame the picture fades out and is unloaded, the gears go.
        /// </summary>
        [Fact]
        public void StartingAnEpisodeShowsTheChapterLoadingScreenUntilIngame()
        {
            var background = GuiSteps.Field<GuiSprite>(App.LoadingScreenView, "_background");
            var busy = App.BusyView;
            App.StartEpisode("episode_1");
            FrameLoop.Step();

            Assert.Equal(ApplicationState.Loading, App.ApplicationState);
            Assert.Equal(1, Drawn("chapter_1", App.GuiSystem.GuiCamera, 0));
            Assert.Equal(new Vector2(1920, 1080), new Vector2(background.Width, background.Height));
            Assert.Equal(1, Drawn("gears", App.GuiSystem.GuiCamera, 0));
            Assert.Equal("Loading", GuiSteps.Field<Label>(busy, "_loading").Text);
            Assert.Equal("Examine things before you use them.", GuiSteps.Field<Label>(busy, "_msg").Text);

            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            _game.StepUntil(() => background.TextureAtlas == null && !GuiSteps.Field<Drawable>(busy, "_msg").Visible, 5);
            FrameLoop.Step();
            Assert.False(background.Visible);
            Assert.Equal(0, Drawn("chapter_1", App.GuiSystem.GuiCamera, 0));
            Assert.Equal(0, Drawn("gears", App.GuiSystem.GuiCamera, 0));

            _game.StopToMainMenu();
        }

        /// <summary>
        /// Save in the in-game menu writes the console save, which shows the busy scroll with
        /// "Saving" for at least three seconds and then hides it.
        /// </summary>
        [Fact]
        public void SavingFromTheIngameMenuShowsTheSavingScrollForAWhile()
        {
            GuiSteps.ToIngame(_game);
            var busy = App.BusyView;
            var saving = GuiSteps.Field<Label>(busy, "_saving");
            int logStart = _game.Log.Length;
            _game.Press(GuiSteps.Menu);
            _game.StepUntil(() => App.BookView.CurrentView == App.BookMenuViewManager.IngameMain && !App.BookView.IsBlocking());
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(App.BookMenuViewManager.IngameMain, "_save"));

            Assert.Contains("[STORAGE] Save completed", _game.Log.Substring(logStart));
            Assert.Equal(1, Drawn("scroll", App.GuiSystem.GuiCamera, 0));
            Assert.True(saving.Visible);
            Assert.Equal("Saving", saving.Text);

            float shown = Time.realtimeSinceStartup;
            _game.StepUntil(() => !saving.Visible, 10);
            Assert.True(Time.realtimeSinceStartup - shown >= 3f);
            Assert.Equal(0, Drawn("scroll", App.GuiSystem.GuiCamera, 0));

            _game.StopToMainMenu();
        }

        /// <summary>
        /// The second screen draws its background and message through its own camera on screen
        /// 1; the switch-screens button swaps it with the main interface, and back.
        /// </summary>
        [Fact]
        public void TheSecondScreenDrawsOnScreenOneAndSwapsWithTheMainScreen()
        {
            var wiiU = (WiiUGameApplication)App;
            Camera second = wiiU.SecondaryGuiSystem.GuiCamera;
            FrameLoop.Step();
            Assert.Equal(1, Drawn("background", second, 1));
            Assert.Equal("The game is shown on the TV.", GuiSteps.Field<Label>(wiiU, "_label").Text);
            Assert.Contains(Graphics.DrawCalls, d => d.Camera == second && d.Material.mainTexture != null && d.Material.mainTexture.name == "default");

            _game.Press(KeyCode.Joystick2Button7);
            Assert.Equal(1, Drawn("background", second, 0));
            Assert.Equal(1, App.GuiSystem.GuiCamera.targetScreenIndex);

            _game.Press(KeyCode.Joystick2Button7);
            Assert.Equal(1, Drawn("background", second, 1));
            Assert.Equal(0, App.GuiSystem.GuiCamera.targetScreenIndex);
        }
    }
}

/*
 * Opens the credits through the main menu's non-public credits button, then checks that the back
 * button returns to the main menu. Afterwards it restores the menu for the next tests.
 */
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class CreditsTests
    {
        private readonly GameRun _game;

        public CreditsTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void CreditsOpenFromTheMainMenuAndBackReturns()
        {
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(_game.Application.BookMenuViewManager.Main, "_credits"));
            Assert.Equal(ApplicationState.Credits, _game.Application.ApplicationState);
            Assert.True(_game.Application.CreditsView.IsActive());

            // Back is pressed only after the GUI effects end, because input is swallowed until
            // then.
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Back);
            _game.StepUntil(() => _game.Application.ApplicationState == ApplicationState.MainMenu);
            GuiSteps.ToMainMenu(_game);
        }
    }
}

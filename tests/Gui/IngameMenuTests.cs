/*
 * The in-game book menu is driven through pad input on the shared game run. The menu button opens
 * it, and the stick and accept choose entries. One test confirms the notification that guards the
 * return to the main menu. The other saves and checks that play resumes with working scene input.
 */
using System;
using System.IO;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class IngameMenuTests
    {
        private readonly GameRun _game;

        public IngameMenuTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToIngame(_game);
        }

        [Fact]
        public void TheIngameMenuReturnsToTheMainMenuAfterConfirmation()
        {
            var manager = _game.Application.BookMenuViewManager;
            _game.Press(GuiSteps.Menu);
            Assert.Equal(ApplicationState.IngameMenu, _game.Application.ApplicationState);
            // The picked entry is read only after the book shows IngameMain and no transition
            // blocks it.
            _game.StepUntil(() => _game.Application.BookView.CurrentView == manager.IngameMain && !_game.Application.BookView.IsBlocking());
            Assert.Same(GuiSteps.Field<LabelButton>(manager.IngameMain, "_continue"), GuiSteps.Picked(_game));

            // Main menu asks first; the notification's first option confirms.
            GuiSteps.Choose(_game, GuiSteps.Field<LabelButton>(manager.IngameMain, "_mainmenu"));
            _game.StepUntil(() => _game.Application.NotificationView.IsActive());
            // The notification alone does not leave the menu; the state changes only after the
            // accept below.
            Assert.Equal(ApplicationState.IngameMenu, _game.Application.ApplicationState);
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Accept);
            _game.StepUntil(() => _game.Application.ApplicationState == ApplicationState.MainMenu);
        }

        /// <summary>
        /// Save, one step below Continue, writes the autosave and closes the book back to play:
        /// the game is no longer paused and accept uses the door in front of the avatar.
        /// </summary>
        [Fact]
        public void SaveByTheStickWritesTheSlotAndPlayGoesOn()
        {
            var app = _game.Application;
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            // The timestamp before the save lets the wait below require a newer write. A missing
            // file gives .NET's fixed earliest time, so any write counts.
            DateTime saved = File.GetLastWriteTimeUtc(save);
            _game.Press(GuiSteps.Menu);
            // One stick step down moves the pick from Continue to Save.
            GuiSteps.Stick(_game, 0f, -1f);
            Assert.Same(GuiSteps.Field<LabelButton>(app.BookMenuViewManager.IngameMain, "_save"), GuiSteps.Picked(_game));
            _game.Press(GuiSteps.Accept);
            _game.StepUntil(() => app.ApplicationState == ApplicationState.Ingame && !app.Paused && File.GetLastWriteTimeUtc(save) > saved);

            // Accept is pressed only when the GUI no longer blocks and an item is under focus, so
            // it reaches the scene rather than the menu.
            _game.StepUntil(() => app.GameContext.MouseOverItem != null && !app.GuiSystem.IsBlocking());
            _game.Press(GuiSteps.Accept);
            // The door's flag shows that the accept was handed to the door after the save.
            _game.StepUntil(() => app.GameContext.GlobalSystem.HasFlag("door_open"));
            _game.StopToMainMenu();
        }
    }
}

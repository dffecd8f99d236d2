/*
 * Console variant of the main menu that builds the right page without a load button and adds quit
 * only when the constructor's allowQuitGame flag is set. The book-close shutdown hook is
 * subscribed inside InitQuitGame, so it exists only when quitting is allowed.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles
{
    internal class ConsolesMainMenuView :
        MainMenuView
    {
        private bool _allowQuitGame;

        protected override string Name
        {
            get { return "MainMenuView"; }
        }

        public ConsolesMainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner, bool allowQuitGame)
            : base(guiElementFactory, owner)
        {
            _allowQuitGame = allowQuitGame;
        }

        protected override void InitPageRight(Page page)
        {
            InitContinueGame(page);
            InitNewGame(page);
            InitCredits(page);
            InitSettings(page);

            if (_allowQuitGame)
            {
                InitQuitGame(page);
            }
        }
    }
}

/*
 * Drives the book-style menu. Init builds the main, settings, in-game and new-game views plus the
 * paired load and save views, and application state changes decide which page the book flips to or
 * whether it closes. The mode recorded at the last state change tells Back which root page to
 * return to. The controller back action is wired to Back only while controller input is active.
 */
using System;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.Menu.Common;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(BookMenuView))]
    public class BookMenuViewManager : AbstractViewManager
    {
        private BookMenuView _book;

        internal MainMenuView Main { get; private set; }
        internal IngameMenuView IngameMain { get; private set; }
        internal NewGameView NewGame { get; private set; }
        internal LoadGameView LoadGameA { get; private set; }
        internal LoadGameView LoadGameB { get; private set; }
        internal SaveGameView SaveGameA { get; private set; }
        internal SaveGameView SaveGameB { get; private set; }
        internal SettingsMenuView Settings { get; private set; }

        public BookMenuView Book { get { return _book; } }

        private BookMenuViewManager.Mode _mode = Mode.Invalid;

        public BookMenuViewManager(AbstractGameApplication application) : base(application)
        {
            // The book is read again in Init, so the view in place at Init time is the one that
            // gets used.
            _book = application.BookView;
        }

        public enum Mode : int
        {
            MainMenu = 0,
            Ingame,
            Invalid
        }
        
        public override void Init()
        {
        	_book = Application.BookView;
            Main = this.CreateView<MainMenuView>();
            Settings = this.CreateView<SettingsMenuView>();
            IngameMain = this.CreateView<IngameMenuView>();
            NewGame = this.CreateView<NewGameView>();
            LoadGameA = this.CreateView<LoadGameView>();
            LoadGameB = this.CreateView<LoadGameView>();
            // Each load page and each save page is linked to its twin in both directions.
            LoadGameA.SetParner(LoadGameB);
            LoadGameB.SetParner(LoadGameA);
            SaveGameA = this.CreateView<SaveGameView>();
            SaveGameB = this.CreateView<SaveGameView>();
            SaveGameA.SetParner(SaveGameB);
            SaveGameB.SetParner(SaveGameA);
            
            // With mouse input the back action stays unregistered here; OnConfigChanged adds or
            // removes it when the input type switches later.
            if (Application.InputManager.IsController())
            {
                Application.InputManager.RegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
            }
            base.Init();
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            base.OnApplicationStateChanged(oldState, newState);

            if (newState == ApplicationState.MainMenu)
            {
                _mode = Mode.MainMenu;
                Open(Main, BookMenuView.FlipDirection.Left);
            }
            else if (newState == ApplicationState.IngameMenu)
            {
                _mode = Mode.Ingame;
                Open(IngameMain, BookMenuView.FlipDirection.Left);
            }
            else if (newState == ApplicationState.Start)
            {
                // Start closes the book at once instead of flipping it shut.
                _mode = Mode.Invalid;
                ForceClose();
            }
            else
            {
                // Any other state flips the book to an empty page towards the right.
                _mode = Mode.Invalid;
                Close();
            }
        }
        
        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            if (oldConfig.Input == Config.InputType.Mouse && newConfig.Input == Config.InputType.Controller)
            {
                Application.InputManager.RegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
            }
            if (oldConfig.Input == Config.InputType.Controller && newConfig.Input == Config.InputType.Mouse)
            {
                // Removal passes the same handler and the same value 50 used at registration.
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnBackActionHandler, 50);
            }
        }

        protected override T InstantiateView<T>()
        {
            // Every view type needs a public constructor taking the GUI element factory and this
            // manager; otherwise Activator.CreateInstance throws.
            return Activator.CreateInstance(typeof(T), Application.GuiElementFactory, this) as T;
        }

        internal void Open(AbstractBookView abstractBookView, BookMenuView.FlipDirection flipDir = BookMenuView.FlipDirection.Left)
        {
            _book.OpenView(abstractBookView, flipDir);
        }

        internal void Close()
        {
            _book.OpenView(null, BookMenuView.FlipDirection.Right);
        }

        internal void ForceClose()
        {
            _book.ForceClose();
        }

        internal bool Back()
        {
            // In the main menu, Back always flips to Main and reports handled, even when Main is
            // already open. In game it flips only from a sub-page and returns false on IngameMain
            // itself, as it also does in Invalid mode.
            switch (_mode)
            {
                case Mode.MainMenu:
                    _book.OpenView(Main, BookMenuView.FlipDirection.Right);
                    return true;
                case Mode.Ingame:
                    if (_book.CurrentView != IngameMain)
                    {
                        _book.OpenView(IngameMain, BookMenuView.FlipDirection.Right);
                        return true;
                    }
                    break;
            }
            return false;
        }

        private bool OnBackActionHandler(InputAction type, InputManager.InputState state, bool handled)
        {
            // prevents multiple (maybe) targeted click events to be executed
            if (Application.GuiSystem.HasPicks())
            {
                return false;
            }
            // Acts only in MainMenu or Ingame mode, and only when the action state is Started.
            return (_mode != Mode.Invalid) && (state == InputManager.InputState.Started) && (Back());
        }
    }
}

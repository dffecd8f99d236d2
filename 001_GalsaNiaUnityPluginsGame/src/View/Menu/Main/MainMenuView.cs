/*
 * Drives the main menu book page through right-page buttons for continue, new game, load, credits
 * and settings, plus quit in this base layout. Each button is wired to a handler that acts on the
 * owning BookMenuViewManager's application. Starting a new game stores the target episode id, then
 * either starts at once or waits for a confirmation notification if an autosave would be
 * overwritten. Quitting only flags a shutdown and closes the book; the application shuts down when
 * the book reports its close animation done.
 */
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.Savegame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
    internal class MainMenuView : AbstractBookView
    {
        //###################################################
        //### Members
        #region Members
        private List<EpisodeInfo> _activeEpisodes = new List<EpisodeInfo>();
        /// <summary>
        /// Episode picked by StartNewGame and read later by StartEpisode, possibly after the user
        /// confirms the override notification.
        /// </summary>
        private string _targetEpisodeId = null;

        /// <summary>
        /// Protected so console subclasses can build a subset of buttons through the Init* helpers,
        /// which leaves any button not built as null.
        /// </summary>
        protected LabelButton _continue;
        protected LabelButton _new;
        protected LabelButton _load;
        protected LabelButton _credits;
        protected LabelButton _settings;
        protected LabelButton _quit;

        /// <summary>
        /// Override-autosave notification; each StartNewGame call that finds an autosave replaces
        /// it with a new one.
        /// </summary>
        private INotificationData _notification;

        /// <summary>
        /// Set by the quit handler so OnBookCloseHandler knows the next close animation should end
        /// the application.
        /// </summary>
        private bool _shutdown;
        #endregion Members
        #region Constructor
        public MainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            :
            base(guiElementFactory, owner)
        {

        }
        #endregion Constructor

        //################################################
        //### Visual state handling
        #region VisualStateHandling
        public override void Init()
        {
            base.Init();
        }

        protected override void InitPageLeft(Page page)
        {            
        }

        protected override void InitPageRight(Page page)
        {
            InitContinueGame(page);
            InitNewGame(page);
            InitLoadGame(page);
            InitCredits(page);
            InitSettings(page);
            InitQuitGame(page);
        }

        protected void InitContinueGame(Page page)
        {

            // The bound path is the page name plus a fixed suffix, so a page named "Right" yields
            // "Right/Continue".
            _continue = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Continue", page);
            _continue.Colors = BookSettings.TextColors;
            _continue.OnClicked += OnContinueClickedHandler;
        }

        protected void InitNewGame(Page page)
        {

            _new = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/New", page);
            _new.Colors = BookSettings.TextColors;
            _new.OnClicked += OnNewGameClickedHandler;
        }

        protected void InitLoadGame(Page page)
        {

            _load = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Load", page);
            _load.Colors = BookSettings.TextColors;
            _load.OnClicked += OnLoadGameClickedHandler;
        }

        protected void InitCredits(Page page)
        {

            _credits = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Credits", page);
            _credits.Colors = BookSettings.TextColors;
            _credits.OnClicked += OnCreditsClickedHandler;
        }

        protected void InitSettings(Page page)
        {

            _settings = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Settings", page);
            _settings.Colors = BookSettings.TextColors;
            _settings.OnClicked += OnSettingsClickedHandler;
        }

        protected void InitQuitGame(Page page)
        {

            _quit = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Quit", page);
            _quit.Colors = BookSettings.TextColors;
            _quit.OnClicked += OnQuitClickedHandler;

            // Subscribed here, so the shutdown hook exists only when the quit button is built;
            // each call adds another subscription.
            Owner.Book.OnAnimationDone += OnBookCloseHandler;
        }

        private void OnContinueClickedHandler(System.Object sender, EventArgs args)
        {
            if (Owner.Application.SavegameManager.HasSavegames())
            {
                // The first listed savegame is treated as the autosave to continue from.
                AbstractSavegameItem autosave = Owner.Application.SavegameManager.GetSavegames().First();
                Owner.Application.SavegameManager.Load(autosave, OnLoadOperationEventHandler);
            }
        }

        public override void Show()
        {
            // Enables or disables continue and load before the page is shown.
            RefeshSavegames();

            if (Owner.Application.InputManager.IsController())
            {
                // Controller focus goes to continue only when an autosave exists, otherwise to new
                // game; button enabling instead follows HasSavegames.
                if (Owner.Application.SavegameManager.HasAutosave())
                {
                    Owner.Book.PickDrawable(_continue);
                }
                else
                {
                    Owner.Book.PickDrawable(_new);
                }
            }
            base.Show();
        }

        private void OnLoadOperationEventHandler(object sender, SavegameLoadOperationEventArgs e)
        {
            if (e.Result == LoadOperationResult.Success)
            { }
        }

        #endregion VisualStateHandling
        //################################################
        //### States     
        #region GuiStates
        public IEnumerable<EpisodeInfo> GetActiveEpisodes()
        {
            return _activeEpisodes;
        }

        private void UpdateActiveEpisodes()
        {
            // Rebuilt from scratch on each call, keeping an episode if it is not locked or the
            // config reports its id unlocked. With episode A unlocked and episode B locked and not
            // in the config, only A is kept.
            _activeEpisodes.Clear();

            if (Owner.Application.ChapterLoader.Episodes.Length > 0)
            {
                foreach (EpisodeInfo e in Owner.Application.ChapterLoader.Episodes)
                {
                    if (!e.Locked || Owner.Application.Config.IsUnlocked(e.Id))
                    {
                        _activeEpisodes.Add(e);
                    }
                }
            }
        }

        private void OnNewGameClickedHandler(System.Object sender, EventArgs args)
        {
            UpdateActiveEpisodes();
            // With no active episodes nothing happens. Exactly one active episode starts directly;
            // more than one opens the NewGame page so the user can choose.
            if (_activeEpisodes.Count > 0)
            {
                if (_activeEpisodes.Count == 1)
                {
                    StartNewGame(_activeEpisodes[0].Id);
                }
                else
                {
                    Owner.Open(Owner.NewGame, BookMenuView.FlipDirection.Left);
                }
            }
        }

        public void StartNewGame(string episodeId)
        {
            _targetEpisodeId = episodeId;

            // An existing autosave would be overwritten, so the user must confirm. Continue starts
            // the stored episode; cancel only removes the notification and leaves _targetEpisodeId
            // set.
            if (Owner.Application.SavegameManager.HasAutosave())
            {
                _notification = NotificationFactory.Create("message_override_autosave", "message_override_continue", "message_override_cancel", OnNewGameOverrideClickedHandler, OnNewGameCancelClickedHandler, NotificationFactory.BaseNotificatonData.Priority.Info);
                Owner.Application.Notifications.AddNotification(_notification);
            }
            else
            {
                StartEpisode();
            }
        }

        private void StartEpisode()
        {
            Owner.Application.StartEpisode(_targetEpisodeId);
        }

        private void OnNewGameOverrideClickedHandler(System.Object sender, EventArgs args)
        {
            Owner.Application.Notifications.RemoveNotification(_notification);

            StartEpisode();

        }

        private void OnNewGameCancelClickedHandler(System.Object sender, EventArgs args)
        {
            Owner.Application.Notifications.RemoveNotification(_notification);
        }

        private void OnLoadGameClickedHandler(System.Object sender, EventArgs args)
        {
            // Load, credits, settings and quit act only in the MainMenu state, so clicks while
            // another state is active are ignored.
            if (Owner.Application.ApplicationState == ApplicationState.MainMenu)
            {
                // Resets the load view to its first page so it never reopens where the user last
                // left it.
                Owner.LoadGameA.SetPage(0);
                Owner.Open(Owner.LoadGameA, BookMenuView.FlipDirection.Left);
            }
        }

        private void OnCreditsClickedHandler(System.Object sender, EventArgs args)
        {
            if (Owner.Application.ApplicationState == ApplicationState.MainMenu)
            {
                // Credits are shown before the state changes to Credits, which also stops further
                // main-menu clicks from acting.
                Owner.Application.CreditsView.Show(true);
                Owner.Application.SetApplicationState(ApplicationState.Credits);
            }
        }

        private void OnSettingsClickedHandler(System.Object sender, EventArgs args)
        {
            if (Owner.Application.ApplicationState == ApplicationState.MainMenu)
            {
                Owner.Open(Owner.Settings, BookMenuView.FlipDirection.Left);
            }
        }

        private void OnBookCloseHandler(System.Object sender, ItemEventArgs<string> args)
        {
            // The book raises this event for every finished animation. Only the "close" animation
            // after quit was clicked shuts down.
            if (_shutdown && args.Value == "close")
            {
                Owner.Application.Shutdown();
            }
        }

        private void OnQuitClickedHandler(System.Object sender, EventArgs args)
        {
            if (Owner.Application.ApplicationState == ApplicationState.MainMenu)
            {
                // Set before Close so the close-animation handler already sees the flag when the
                // event fires.
                _shutdown = true;
                Owner.Close();
                Owner.Application.StartScreenView.Shutdown();
            }
        }

        virtual internal void RefeshSavegames()
        {
            // Both buttons follow HasSavegames. The null checks cover layouts that never created
            // _load or _continue, such as the console main menu.
            if (Owner.Application.SavegameManager.HasSavegames())
            {
                if (_continue != null)
                    _continue.Enable();

                if (_load != null)
                    _load.Enable();
            }
            else
            {

                if (_load != null)
                    _load.Disable();

                if (_continue != null)
                    _continue.Disable();
            }
        }

        internal override void CloseAllNotifications()
        {
            base.CloseAllNotifications();

            // Removes the last notification created by StartNewGame, even if the user already
            // dismissed it.
            if (_notification != null)
            {
                Owner.Application.Notifications.RemoveNotification(_notification);
            }
        }
        #endregion GuiStates
    }
}

/*
 * Draws the in-game book menu, with Continue, Save, Load, Settings and Main menu buttons on the
 * right page and nothing on the left. Show re-checks the savegame manager to enable or disable
 * Save, Settings and Load, and with a controller puts focus on Continue. Save and Load reset the
 * matching view to its first page before the book flips to it. Main menu does not quit at once: it
 * posts a confirmation notification whose OK handler stops the game and whose Cancel handler only
 * removes the notification.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Notification;
using System;
using Page = GalsaNia.UnityPlugins.Game.GUI.Book.Page;
namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
	internal class IngameMenuView : AbstractBookView
	{
		protected LabelButton _continue;
		protected LabelButton _save;
		protected LabelButton _load;
		protected LabelButton _settings;
		protected LabelButton _mainmenu;
		private GameContext _context;
		/// <summary>
		/// Created on first use by OnMainMenuClickedHandler and then kept for reuse.
		/// </summary>
		private INotificationData _quitNotification;
		public IngameMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner)
		{
		}
		protected override void InitPageLeft(Page page)
		{
		}
		protected override void InitPageRight(Page page)
		{
			this.InitContinueGame(page);
			this.InitSaveGame(page);
			this.InitLoadGame(page);
			this.InitSettings(page);
			this.InitMainMenu(page);
		}
		public override void Show()
		{
			base.Show();
			this.RefreshSavegames();
			if (base.Owner.Application.InputManager.IsController())
			{
				// Picking is cleared both on the book and in the GUI system, so Continue is left
				// as the only picked element.
				base.Owner.Book.ClearPicking();
				base.Owner.Book.Application.GuiSystem.ClearPicking();
				base.Owner.Book.PickDrawable(this._continue);
			}
		}
		internal void RefreshSavegames()
		{
			// Settings follows the same condition as Save, so both are unavailable whenever the
			// manager reports that saving is not possible.
			if (base.Owner.Application.SavegameManager.CanSave())
			{
				this._settings.Enable();
				this._save.Enable();
			}
			else
			{
				this._settings.Disable();
				this._save.Disable();
			}
			// Load is offered only while at least one savegame exists.
			if (base.Owner.Application.SavegameManager.HasSavegames())
			{
				this._load.Enable();
				return;
			}
			this._load.Disable();
		}
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			// Net effect: _context becomes newContext when that is non-null, becomes null when
			// only the old context is given, and stays unchanged when both are null.
			if (oldContext != null)
			{
				this._context = null;
			}
			if (newContext != null)
			{
				this._context = newContext;
			}
		}
		private void InitContinueGame(Page page)
		{
			this._continue = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Continue", page);
			this._continue.Colors = this.BookSettings.TextColors;
			this._continue.OnClicked += new EventHandler(this.OnContinueClickedHandler);
		}
		private void InitLoadGame(Page page)
		{
			this._load = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Load", page);
			this._load.Colors = this.BookSettings.TextColors;
			this._load.OnClicked += new EventHandler(this.OnLoadGameClickedHandler);
		}
		private void InitSaveGame(Page page)
		{
			this._save = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Save", page);
			this._save.Colors = this.BookSettings.TextColors;
			this._save.OnClicked += new EventHandler(this.OnSaveClickedHandler);
		}
		private void InitSettings(Page page)
		{
			this._settings = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Settings", page);
			this._settings.Colors = this.BookSettings.TextColors;
			this._settings.OnClicked += new EventHandler(this.OnSettingsClickedHandler);
		}
		private void InitMainMenu(Page page)
		{
			this._mainmenu = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/MainMenu", page);
			this._mainmenu.Colors = this.BookSettings.TextColors;
			this._mainmenu.OnClicked += new EventHandler(this.OnMainMenuClickedHandler);
		}
		private void OnContinueClickedHandler(object sender, EventArgs args)
		{
			base.Owner.Application.SetApplicationState(ApplicationState.Ingame);
		}
		protected virtual void OnSaveClickedHandler(object sender, EventArgs args)
		{
			base.Owner.SaveGameA.SetPage(0);
			base.Owner.Open(base.Owner.SaveGameA, BookMenuView.FlipDirection.Left);
		}
		protected virtual void OnLoadGameClickedHandler(object sender, EventArgs args)
		{
			base.Owner.LoadGameA.SetPage(0);
			base.Owner.Open(base.Owner.LoadGameA, BookMenuView.FlipDirection.Left);
		}
		private void OnSettingsClickedHandler(object sender, EventArgs args)
		{
			base.Owner.Open(base.Owner.Settings, BookMenuView.FlipDirection.Left);
		}
		private void OnMainMenuClickedHandler(object sender, EventArgs args)
		{
			// The notification is created once and the same object is reused on later clicks. Both
			// of its handlers remove that object again.
			if (this._quitNotification == null)
			{
				this._quitNotification = NotificationFactory.Create("notification_unsaved_gameplay_quit", "notification_ok", "notification_cancel", new EventHandler(this.OnQuitGameContinueClickedHandler), new EventHandler(this.OnQuitGameCancelClickedHandler), NotificationFactory.BaseNotificatonData.Priority.Info);
			}
			base.Owner.Application.Notifications.AddNotification(this._quitNotification);
		}
		private void OnQuitGameContinueClickedHandler(object sender, EventArgs args)
		{
			// The dialog is removed before StopGame switches to the main menu state.
			base.Owner.Application.Notifications.RemoveNotification(this._quitNotification);
			base.Owner.Application.StopGame(false, ApplicationState.MainMenu);
		}
		private void OnQuitGameCancelClickedHandler(object sender, EventArgs args)
		{
			base.Owner.Application.Notifications.RemoveNotification(this._quitNotification);
		}
		internal override void CloseAllNotifications()
		{
			base.CloseAllNotifications();
			// It is removed only if it was ever created, since the field stays null until the
			// first Main menu click.
			if (this._quitNotification != null)
			{
				base.Owner.Application.Notifications.RemoveNotification(this._quitNotification);
			}
		}
	}
}

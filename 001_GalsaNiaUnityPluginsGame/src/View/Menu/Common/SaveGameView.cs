/*
 * Lists only savegames of type Default, and on the first page puts an editable "newgame" entry at
 * the top for creating a new save. The Save button takes the selected entry's text as the name and
 * either overwrites that entry's stored savegame or creates a new one. A successful save flips the
 * book back to the in-game menu.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Savegame;
using System;
using Page = GalsaNia.UnityPlugins.Game.GUI.Book.Page;
namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
	public class SaveGameView : AbstractLoadSaveGameView
	{
		private const int MAX_CHARS = 20;
		private LabelButton _save;
		public SaveGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner)
		{
		}
		protected override void InitPageRight(Page page)
		{
			base.InitPageRight(page);
			this._save = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Save", page);
			this._save.Colors = base.Owner.Book.Settings.TextColors;
			this._save.OnClicked += new EventHandler(this.OnSaveClickedHandler);
		}
		protected override void CreateContent(int offset = 0)
		{
			if (this._page == 0)
			{
				this.CreateSaveGameItem("newgame", base.Owner.Application.GetCurrentEpisodeName(), base.Owner.Application.GetCurrentChapterName(), base.SavegameManager.CurrentTimePlayed, DateTime.Now);
			}
			// Page 0 holds the new entry plus saves 0–3, so later pages start one index earlier:
			// page 1 begins at 5 - 1 = 4.
			base.CreateContent((this._page <= 0) ? 0 : 1);
			foreach (TextInputButton current in base.GetTextInputButtons())
			{
				// Typing is allowed only when no controller is in use.
				current.Editable = !base.Owner.Application.InputManager.IsController();
				current.MaxChars = MAX_CHARS;
			}
		}
		protected override AbstractSavegameItem[] SavegameItems
		{
			get
			{
				return Array.FindAll<AbstractSavegameItem>(base.SavegameItems, (AbstractSavegameItem savegame) => savegame.Type == AbstractSavegameItem.SavegameType.Default);
			}
		}
		private void OnSaveClickedHandler(object sender, EventArgs args)
		{
			if (this._selectedItem != null)
			{
				this._savegames[this._selectedItem].EditMode = false;
				if (!string.IsNullOrEmpty(this._savegames[this._selectedItem].Text))
				{
					// Text that still shows the placeholder caption is replaced by the chapter's
					// localized name.
					if (this._savegames[this._selectedItem].Text.StartsWith(this.Localize("loadgame_newgame")))
					{
						this._selectedItem.SetName(this.GetChapterName(this._selectedItem.Chapter));
					}
					else
					{
						this._selectedItem.SetName(this._savegames[this._selectedItem].Text);
					}
					// Entries backed by a stored save overwrite it; the new entry creates one.
					if (this._selectedItem.SaveGame != null)
					{
						base.SavegameManager.Save(this._selectedItem.Name, this._selectedItem.SaveGame, new AbstractSavegameManager.SaveOperationEventHandler(this.OnLoadOperationEventHandler));
					}
					else
					{
						base.SavegameManager.Save(this._selectedItem.Name, new AbstractSavegameManager.SaveOperationEventHandler(this.OnLoadOperationEventHandler));
					}
				}
				else
				{
					// An emptied name saves nothing and gets the placeholder back.
					this.UpdateNewGameItem();
				}
			}
		}
		private void OnLoadOperationEventHandler(object sender, SavegameSaveOperationEventArgs e)
		{
			if (e.Result == SaveOperationResult.Success)
			{
				base.Owner.Open(base.Owner.IngameMain, BookMenuView.FlipDirection.Right);
			}
		}
		protected override void OnSaveGameClickedHandler(object sender, EventArgs args)
		{
			base.OnSaveGameClickedHandler(sender, args);
			if (this._selectedItem.Name == "newgame" && sender is TextInputButton)
			{
				TextInputButton textInputButton = sender as TextInputButton;
				// When the new entry enters editing while still showing its placeholder, the text
				// is cleared so the user types into an empty field.
				if (textInputButton.EditMode && textInputButton.Text.StartsWith(this.Localize("loadgame_newgame")))
				{
					textInputButton.Text = "";
				}
			}
		}
	}
}

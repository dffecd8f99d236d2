/*
 * Extends the savegame list with loading. The Load button, or a second click on the entry that is
 * already selected, passes that entry's stored savegame to the manager's Load; the completion
 * callback does nothing.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using Page = GalsaNia.UnityPlugins.Game.GUI.Book.Page;
namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
	public class LoadGameView : AbstractLoadSaveGameView
	{
		private LabelButton _load;
		public LoadGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner)
		{
		}
		protected override void InitPageRight(Page page)
		{
			base.InitPageRight(page);
			this._load = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Load", page);
			this._load.Colors = base.Owner.Book.Settings.TextColors;
			this._load.OnClicked += new EventHandler(this.OnLoadClickedHandler);
		}
		protected override void OnSaveGameClickedHandler(object sender, EventArgs args)
		{
			// This check runs before the base handler, so only a click on an entry selected by an
			// earlier click loads it. The first click just selects it.
			if (this._selectedItem != null && this._savegames[this._selectedItem] == sender && this._savegames[this._selectedItem].CurrentState == LabelButton.State.Selected)
			{
				this.LoadSelectedSaveGame();
			}
			base.OnSaveGameClickedHandler(sender, args);
		}
		private void OnLoadClickedHandler(object sender, EventArgs args)
		{
			this.LoadSelectedSaveGame();
		}
		private void LoadSelectedSaveGame()
		{
			// Nothing happens while no entry is selected.
			if (this._selectedItem != null)
			{
				base.SavegameManager.Load(this._selectedItem.SaveGame, new AbstractSavegameManager.LoadOperationEventHandler(this.OnLoadOperationEventHandler));
			}
		}
		private void OnLoadOperationEventHandler(object sender, Savegame.SavegameLoadOperationEventArgs e)
		{
		}
	}
}

/*
 * Shows the stored savegames as a paged list of text buttons on the right book page, and the
 * details of the selected one (episode, chapter, play time and image) on the left page. Show
 * clears the selection, rebuilds the list for the current page through UpdateContent and selects
 * its first entry. CreateContent walks the savegame array from the page offset, and
 * CreateSaveGameItem stacks one button with an info label per entry, keying each button by its
 * SavegameData in _savegames. Clicking an entry selects it and refills the left page. Prev and
 * Next do not redraw this view: they set the page on the partner view and let the book open that
 * partner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Savegame;
using Page = GalsaNia.UnityPlugins.Game.GUI.Book.Page;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
	public abstract class AbstractLoadSaveGameView : AbstractSubBookView
	{
		/// <summary>
		/// Upper bound on entries per page. CreateContent stops once _savegames holds this many,
		/// counting any entries a subclass added before calling it.
		/// </summary>
		protected const int MAX_SAVEGAMES = 5;

		/// <summary>
		/// Vertical gap added below each entry's info label when entries are stacked.
		/// </summary>
		private const int PADDING = 10;

		private AbstractSavegameManager _manager;

		private Label _episode;

		private Label _chapter;

		private Label _playtimeLabel;

		private Label _playtime;

		private GuiSprite _image;

		private Container _content;

		private LabelButton _prev;

		private LabelButton _next;

		/// <summary>
		/// Zero-based index of the last page, computed by UpdatePageCount. It is -1 when there are
		/// no savegames, so no page passes the range checks in SetPage and OpenPage.
		/// </summary>
		private int _pageCount = -1;

		protected int _page;

		protected AbstractLoadSaveGameView.SavegameData _selectedItem;

		/// <summary>
		/// Maps each entry's data to its button, looked up by the SavegameData instance. Count also
		/// serves as the number of entries already placed on the current page.
		/// </summary>
		protected Dictionary<AbstractLoadSaveGameView.SavegameData, TextInputButton> _savegames = new Dictionary<AbstractLoadSaveGameView.SavegameData, TextInputButton>();

		/// <summary>
		/// Y position for the next created entry. Show resets it to 0 and CreateSaveGameItem
		/// advances it.
		/// </summary>
		private int _nextItemPos;

		/// <summary>
		/// View that Prev and Next hand the target page to and then open; it is set through
		/// SetParner.
		/// </summary>
		protected AbstractLoadSaveGameView _partner;

		protected AbstractSavegameManager SavegameManager
		{
			get
			{
				return this._manager;
			}
		}

		/// <summary>
		/// Savegames to list, fetched anew from the manager on every read, including each loop
		/// check in CreateContent. Subclasses override it to filter the list.
		/// </summary>
		protected virtual AbstractSavegameItem[] SavegameItems
		{
			get
			{
				return this.SavegameManager.GetSavegames().ToArray();
			}
		}

		public AbstractLoadSaveGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner)
		{
		}

		public void SetParner(AbstractLoadSaveGameView partner)
		{
			this._partner = partner;
		}

		protected IEnumerable<TextInputButton> GetTextInputButtons()
		{
			return this._savegames.Values;
		}

		public override void Init()
		{
			this._manager = base.Owner.Application.SavegameManager;
			base.Init();
		}

		protected override void InitPageLeft(Page page)
		{
			base.InitPageLeft(page);
			this._episode = this.GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Episode", page);
			this._episode.Color = base.Owner.Book.Settings.LabelTextColor;
			this._episode.HighColor = base.Owner.Book.Settings.LabelTextColor;
			this._chapter = this.GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Chapter", page);
			this._chapter.Color = base.Owner.Book.Settings.LabelTextColor;
			this._chapter.HighColor = base.Owner.Book.Settings.LabelTextColor;
			this._playtimeLabel = this.GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/PlayTimeLabel", page);
			this._playtimeLabel.Color = base.Owner.Book.Settings.LabelTextColor;
			this._playtimeLabel.HighColor = base.Owner.Book.Settings.LabelTextColor;
			this._playtime = this.GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/PlayTime", page);
			this._playtime.Color = base.Owner.Book.Settings.LabelTextColor;
			this._playtime.HighColor = base.Owner.Book.Settings.LabelTextColor;
			this._image = this.GuiElementFactory.CreatePropertyBound<GuiSprite>(page.Name + "/Image", page);
		}

		protected override void InitPageRight(Page page)
		{
			this._content = this.GuiElementFactory.CreatePropertyBound<Container>(page.Name + "/Content", page);
			this._prev = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Prev", this._content);
			this._prev.Colors = base.Owner.Book.Settings.TextColors;
			this._prev.OnClicked += new EventHandler(this.OnPrevClickedHandler);
			this._next = this.GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Next", this._content);
			this._next.Colors = base.Owner.Book.Settings.TextColors;
			this._next.OnClicked += new EventHandler(this.OnNextClickedHandler);
		}

		private void OnPrevClickedHandler(object sender, EventArgs args)
		{
			this.OpenPage(this._page - 1);
		}

		private void OnNextClickedHandler(object sender, EventArgs args)
		{
			this.OpenPage(this._page + 1);
		}

		/// <summary>
		/// The flip direction depends on whether the target lies before the current page. Going
		/// back flips right; going forward flips left and always targets the page after the current
		/// one.
		/// </summary>
		private void OpenPage(int page)
		{
			if (page < this._page)
			{
				this.OpenPage(page, BookMenuView.FlipDirection.Right);
			}
			else
			{
				this.OpenPage(this._page + 1, BookMenuView.FlipDirection.Left);
			}
		}

		/// <summary>
		/// Out-of-range pages are ignored, so Prev on page 0 or Next on the last page does nothing.
		/// Otherwise the partner takes the page before the book opens it.
		/// </summary>
		private void OpenPage(int page, BookMenuView.FlipDirection flipDir)
		{
			if (page >= 0 && page <= this._pageCount)
			{
				this._partner.SetPage(page);
				base.Owner.Book.OpenView(this._partner, flipDir);
			}
		}

		public void SetPage(int page)
		{
			// The page count is recomputed first so the bound matches the current savegames. A
			// page outside 0..last leaves _page unchanged.
			this.UpdatePageCount();
			if (page >= 0 && page <= this._pageCount)
			{
				this._page = page;
			}
		}

		public override void Show()
		{
			base.Show();
			// Entries are stacked from the top again. Clearing the selection lets the first entry
			// be accepted below, because ShowSaveGameView ignores an item that is already
			// selected.
			this._nextItemPos = 0;
			this._selectedItem = null;
			// The details stay hidden when the page has no entries, because ShowSaveGameView then
			// never runs.
			this.HideSaveGameView();
			this.UpdateContent();
			if (this._savegames.Count > 0)
			{
				this.ShowSaveGameView(this._savegames.Keys.First<AbstractLoadSaveGameView.SavegameData>());
			}
		}

		public void UpdateContent()
		{
			this.ClearContent();
			this.CreateContent(0);
			this.UpdatePageCount();
			this.UpdateNavationLabels();
		}

		protected virtual void CreateContent(int offset = 0)
		{
			// Starts at page * MAX_SAVEGAMES minus offset. For example, page 2 with offset 0
			// begins at index 10 and stops at the array end or once five entries exist.
			for (int i = this._page * MAX_SAVEGAMES - offset; i < this.SavegameItems.Length; i++)
			{
				if (this._savegames.Count >= MAX_SAVEGAMES)
				{
					break;
				}
				AbstractSavegameItem savegame = this.SavegameItems[i];
				this.CreateSaveGameItem(savegame);
			}
		}

		private void UpdateNavationLabels()
		{
			this._prev.Pickable = (this._page > 0);
			this._prev.Visible = (this._page > 0);
			this._next.Pickable = (this._page < this._pageCount);
			this._next.Visible = (this._page < this._pageCount);
		}

		private void UpdatePageCount()
		{
			// Ceiling of the count over five, minus one: 0 items give -1, 5 items give 0, and 7
			// items give ceil(1.4) - 1 = 1.
			this._pageCount = (int)Math.Ceiling(this.SavegameItems.Length / (float)MAX_SAVEGAMES) - 1;
		}

		private void ClearContent()
		{
			foreach (TextInputButton current in this._savegames.Values)
			{
				// The info labels were created as children of these buttons.
				this.GuiElementFactory.Destroy(current, false);
			}
			this._savegames.Clear();
		}

		protected void CreateSaveGameItem(AbstractSavegameItem savegame)
		{
			this.CreateSaveGameItem(savegame.CreationDateTime, new AbstractLoadSaveGameView.SavegameData(savegame));
		}

		protected void CreateSaveGameItem(string name, string episode, string chapter, TimeSpan timePlayed, DateTime creationDateTime)
		{
			this.CreateSaveGameItem(creationDateTime, new AbstractLoadSaveGameView.SavegameData(name, episode, chapter, timePlayed));
		}

		protected void CreateSaveGameItem(DateTime creationDateTime, AbstractLoadSaveGameView.SavegameData meta)
		{
			TextInputButton savegameItem = this.GuiElementFactory.Create<TextInputButton>(this._content.Name + "/Name(" + meta.Name + ")", this._content);
			savegameItem.FontName = "book";
			savegameItem.FontSize = 20;
			savegameItem.Colors = base.Owner.Book.Settings.TextColors;
			savegameItem.OnClicked += new EventHandler(this.OnSaveGameClickedHandler);
			// Each entry is placed at the running offset, so it sits below the previous entry's
			// info label.
			savegameItem.Y = this._nextItemPos;
			string str = meta.Name;
			// Autosaves and the placeholder entry named "newgame" show localized captions; other
			// entries show their stored name.
			if (meta.Type == AbstractSavegameItem.SavegameType.Autosave)
			{
				str = this.Localize("loadgame_autosave");
			}
			else if (meta.Name == "newgame")
			{
				str = this.Localize("loadgame_newgame");
			}
			savegameItem.Text = str;
			Label savegameInfo = this.GuiElementFactory.Create<Label>(this._content.Name + "/Info(" + meta.Name + ")", savegameItem);
			savegameInfo.FontName = "book";
			savegameInfo.FontSize = 14;
			// The label is anchored at the button's bottom with its own top as origin, so it hangs
			// directly below the button text.
			savegameInfo.VAnchor = Container.VerticalAlignment.Bottom;
			savegameInfo.VOrigin = Container.VerticalAlignment.Top;
			savegameInfo.HighColor = base.Owner.Book.Settings.DisabledTextColor;
			savegameInfo.Color = base.Owner.Book.Settings.DisabledTextColor;
			savegameInfo.Text = string.Format("{0}, {1}", this.GetChapterName(meta.Chapter), this.FormatLocalized(creationDateTime));
			savegameInfo.Pickable = false;
			savegameInfo.Clickable = false;
			// Advances the offset by both heights plus padding. A 24-high button with a 16-high
			// label moves the next entry down by 50.
			this._nextItemPos += savegameItem.Height + savegameInfo.Height + PADDING;
			// Dictionary.Add throws if the same SavegameData instance is added twice.
			this._savegames.Add(meta, savegameItem);
		}

		protected virtual void OnSaveGameClickedHandler(object sender, EventArgs args)
		{
			// Finds the entry whose button raised the click. Single throws unless exactly one
			// button matches.
			this.ShowSaveGameView(this._savegames.Single((KeyValuePair<AbstractLoadSaveGameView.SavegameData, TextInputButton> pair) => pair.Value == sender).Key);
		}

		private string FormatLocalized(DateTime date)
		{
			System.Globalization.DateTimeFormatInfo dateTimeFormat = base.Owner.Application.Config.GetCultureInfo().DateTimeFormat;
			// Every run of y in the culture's short date pattern becomes "yy", so "dd.MM.yyyy"
			// turns into "dd.MM.yy". The result is the short date followed by the short time.
			dateTimeFormat.ShortDatePattern = Regex.Replace(dateTimeFormat.ShortDatePattern, "y+", "yy");
			return string.Format("{0} {1}", date.ToString("d", dateTimeFormat), date.ToString("t", dateTimeFormat));
		}

		public string FormatLocalized(string format, params object[] values)
		{
			return string.Format(base.Owner.Application.Config.GetCultureInfo(), format, values);
		}

		private string GetEpisodeName(string episode)
		{
			return this.Localize(string.Format("{0}", episode));
		}

		protected string GetChapterName(string chapter)
		{
			return this.Localize(string.Format("chapter_{0}", chapter));
		}

		private void HideSaveGameView()
		{
			this._episode.Hide(false);
			this._chapter.Hide(false);
			this._image.Hide(false);
			this._playtime.Hide(false);
			this._playtimeLabel.Hide(false);
		}

		private void ShowSaveGameView()
		{
			this._episode.Show(false);
			this._chapter.Show(false);
			this._image.Show(false);
			this._playtime.Show(false);
			this._playtimeLabel.Show(false);
		}

		private void ShowSaveGameView(AbstractLoadSaveGameView.SavegameData data)
		{
			// A click on the already selected entry changes nothing here.
			if (this._selectedItem != data)
			{
				if (base.Owner.Application.InputManager.IsController())
				{
					// With a controller, focus is also moved onto the entry's button.
					base.Owner.Book.PickDrawable(this._savegames[data]);
				}
				this.SetSelectedItem(data);
				// Entries built without an episode leave the previously shown episode text in
				// place.
				if (data.Episode != null)
				{
					this._episode.Text = this.GetEpisodeName(data.Episode);
				}
				this._chapter.Text = this.GetChapterName(data.Chapter);
				// Shows only the hours and minutes of the play time, two digits each: 1 h 5 min
				// gives "01:05".
				this._playtime.Text = this.FormatLocalized("{0:00}:{1:00}", new object[]
				{
					data.TimePlayed.Hours,
					data.TimePlayed.Minutes
				});
				// The image is chosen by chapter from the GUI textures under "SaveGameView/".
				this._image.TextureAtlas = base.Owner.Application.ResourceManager.GetGuiTexture("SaveGameView/" + data.Chapter);
				this.ShowSaveGameView();
			}
		}

		private void SetSelectedItem(AbstractLoadSaveGameView.SavegameData data)
		{
			if (this._selectedItem != null)
			{
				this._savegames[this._selectedItem].Unselect();
				// This runs before _selectedItem is reassigned because it works on the current
				// selection: it ends editing on the entry being left and restores that entry's
				// placeholder caption.
				this.UpdateNewGameItem();
			}
			this._savegames[data].Select();
			this._selectedItem = data;
		}

		/// <summary>
		/// Leaves text editing on the selected button. If the user cleared the "newgame" entry's
		/// text, its localized placeholder caption is restored.
		/// </summary>
		protected void UpdateNewGameItem()
		{
			this._savegames[this._selectedItem].EditMode = false;
			if (string.IsNullOrEmpty(this._savegames[this._selectedItem].Text) && this._selectedItem.Name == "newgame")
			{
				this._savegames[this._selectedItem].Text = this.Localize("loadgame_newgame");
			}
		}

		/// <summary>
		/// Display data for one list entry. It is either copied from a stored savegame, which is
		/// kept in SaveGame, or built from loose values for an entry with no stored save yet, in
		/// which case SaveGame stays null.
		/// </summary>
		protected class SavegameData
		{
			public string Name
			{
				get;
				private set;
			}

			public string Episode
			{
				get;
				private set;
			}

			public string Chapter
			{
				get;
				private set;
			}

			public TimeSpan TimePlayed
			{
				get;
				private set;
			}

			public AbstractSavegameItem.SavegameType Type
			{
				get;
				private set;
			}

			public AbstractSavegameItem SaveGame
			{
				get;
				private set;
			}

			public SavegameData(AbstractSavegameItem savegame)
			{
				this.SaveGame = savegame;
				this.Name = savegame.Name;
				this.Episode = savegame.Episode;
				this.Chapter = savegame.Chapter;
				this.TimePlayed = savegame.TimePlayed;
				this.Type = savegame.Type;
			}

			public SavegameData(string name, string episode, string chapter, TimeSpan time)
			{
				this.Name = name;
				this.Episode = episode;
				this.Chapter = chapter;
				this.TimePlayed = time;
			}

			/// <summary>
			/// SaveGameView uses this to replace the name right before saving.
			/// </summary>
			internal void SetName(string name)
			{
				this.Name = name;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using GalsaNia.UnityPlugins.Game.Util;

using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	/// <summary>
	/// Represents the container which contains visible and pickable items.
	/// </summary>
	internal class Table : Container
	{
		/// <summary>
		/// Raised after a faded page change, once the new page has been laid out and before it
		/// fades in.
		/// </summary>
		public EventUtil<Action> OnPageChanged = new EventUtil<Action>();
		
		ContinuesEaser _alphaEaser;
		
		int _colums = 2;
		int _rows = 4;
		int _padding = 2;
		
		List<Drawable> _items = new List<Drawable>();
		List<AbstractGuiElement> _currentItems = new List<AbstractGuiElement>();
		int _page = 0;
		
		bool _itemsVisible = false;
		bool _itemPickable = false;
		float _itemsAlpha = 1f;
		
		//
		// construction
		//
		public Table(string name) : base(name)
		{
		}
		
		public Table(string name, int colums, int rows, GuiSystem guiSystem) : base(name)
		{
			_colums = colums;
			_rows = rows;
		}
		
		ContinuesEaser AlphaEaser
		{
			get {
				if(_alphaEaser == null)
				{
					_alphaEaser = new ContinuesEaser(UpdateAlphaFade);
					_alphaEaser.OnEaseDone += AlphaFadeDone;
				}
				
				return _alphaEaser;	
			}
		}
		
		public override void Update (float deltaTime)
		{
			AlphaEaser.Update(deltaTime);
			
			base.Update (deltaTime);
		}
		
		void UpdateAlphaFade (ContinuesEaser easer)
		{
			ItemsAlpha = easer.Current;
		}
		
		/// <summary>
		/// Only the end of the fade-out (value 0) switches the page content. The fade-in ends at 1
		/// and does nothing further.
		/// </summary>
		void AlphaFadeDone (ContinuesEaser easer)
		{
			if(easer.Current == 0f)
			{
				Refresh();
				OnPageChanged.Invoke();
				AlphaEaser.Ease(0f, 1f, 0.3f);
			}
		}
		
		public void ClearFade()
		{
			if(AlphaEaser.IsEasing())
				AlphaEaser.Cancel();
		}
		
		//
		// properties
		//
		
		/// <summary>
		/// Gets or sets the number of columns. Default value is 2.
		/// </summary>
		public int Colums
		{
			get { return _colums; }
			set 
			{ 
				_colums = value;
				Refresh();
				
				UpdateProperties();
			}
		}
		
		/// <summary>
		/// Gets or sets the number of rows. Default value is 4.
		/// </summary>
		public int Rows
		{
			get { return _rows; }
			set 
			{ 
				_rows = value;
				Refresh();
				
				UpdateProperties();
			}
		}
		
		/// <summary>
		/// Gets or sets the padding between items. Default value is 2.
		/// </summary>
		public int Padding
		{
			get { return _padding; }
			set
			{
				_padding = value;
				Refresh();
				
				UpdateProperties();
			}
		}
		
		public override int Width{
			set {
				base.Width = value;
				
				Refresh();
			}
		}
		
		public override int Height{
			set {
				base.Height = value;
				
				Refresh();
			}
		}
		
		//
		// methods
		//
		
		/// <summary>
		/// Adds an item to the table which can be displayed.
		/// </summary>
		/// <param name="item">The item which is to be added.</param>
		public void AddItem(Drawable item)
		{
			// The new item is not positioned or added to the current page until the next Refresh.
			item.Parent = this;
			item.Color = ColorUtil.ChangeAlpha(item.Color, _itemsAlpha);
			SetItemsAlpha(item.Children, _itemsAlpha);
			
			_items.Add(item);
		}
		
		/// <summary>
		/// Removes an item from the table.
		/// </summary>
		/// <param name="item">The item which is to be removed.</param>
		public void RemoveItem(Drawable item)
		{
			if(ContainsItem(item))
			{
				RemoveChild (item);
				_items.Remove(item);
				
				UpdateCurrentPage();
			}
		}
		
		void UpdateCurrentPage(){
			// Pulls the page back after a removal. With no items, Pages is 0, the target page is
			// -1, and SetPage rejects it.
			if(_page >= Pages)
				SetPage(Pages - 1, _itemsVisible);
		}
		
		/// <summary>
		/// Removes an item from the table.
		/// </summary>
		/// <param name="index">The index of the item which is to be removed.</param>
		public void RemoveItem(int index)
		{
			if(index >= 0 && index < _items.Count)
				RemoveItem(_items[index]);
		}
		
		/// <summary>
		/// Removes all items from the table.
		/// </summary>
		public void Clear()
		{
			foreach(Drawable item in _items)
				RemoveChild(item);
			
			_items.Clear();
			_currentItems.Clear();
			_page = 0;
		}
		
		/// <summary>
		/// Gets an enumarable collection of all items included by this panel.
		/// </summary>
		public IEnumerable<Drawable> Items
		{
			get { return _items; }
		}
		
		/// <summary>
		/// Gets an enumarable collection of all items which are currently showing.
		/// </summary>
		public IEnumerable<AbstractGuiElement> CurrentItems
		{
			get { return _currentItems; }
		}
		
		/// <summary>
		/// Determines whether the items should be visible or not.
		/// </summary>
		public bool ItemsVisible
		{
			get { return _itemsVisible; }
			set {
				_itemsVisible = value;
				SetItemsVisible(_currentItems, value);
			}
		}
		
		void SetItemsVisible(IEnumerable<AbstractGuiElement> items, bool visible)
		{
			foreach(AbstractGuiElement element in items)
			{
				if(element is Drawable)
					(element as Drawable).Visible = visible;
				
				SetItemsVisible(element.Children, visible);
			}
		}
		
		/// <summary>
		/// Determines whether the items are pickable.
		/// </summary>
		public bool ItemsPickable
		{
			get { return _itemPickable; }
			set { 
				_itemPickable = value;
				foreach(Drawable item in _currentItems){
					item.Pickable = value;
				}
			}
		}
		
		void SetItemsPickable(IEnumerable<AbstractGuiElement> items, bool pickable)
		{
			foreach(AbstractGuiElement element in items)
			{
				if(element is Drawable)
					(element as Drawable).Pickable = pickable;
				
				SetItemsPickable(element.Children, pickable);
			}
		}
		
		/// <summary>
		/// Gets or sets the alpha channel of all items.
		/// </summary>
		public float ItemsAlpha
		{
			get { return _itemsAlpha; }
			set { 
				_itemsAlpha = value;
				SetItemsAlpha(_currentItems, value);
			}
		}
		
		void SetItemsAlpha(IEnumerable<AbstractGuiElement> items, float alpha)
		{
			foreach(AbstractGuiElement element in items)
			{
				if(element is Drawable)
					(element as Drawable).Alpha = alpha;
				
				SetItemsAlpha(element.Children, alpha);
			}
		}
		
		/// <summary>
		/// Get the amount of pages.
		/// </summary>
		public int Pages
		{
			// Rounds up to whole pages; for example, 9 items in a 2 x 4 grid give 2 pages.
			get { return (int)System.Math.Ceiling((double)_items.Count / (double)(_colums * _rows)); }
		}
		
		/// <summary>
		/// Gets the current page.
		/// </summary>
		public int CurrentPage
		{
			get { return _page; }
		}
		
		/// <summary>
		/// Refreshes all items and their position.
		/// </summary>
		public void Refresh()
		{
			// Layout is skipped while a fade runs; the page is laid out when the fade-out
			// finishes.
			if(AlphaEaser.IsEasing())
				return;
			
			// Every item is detached and hidden first, so only the current page stays parented,
			// visible and pickable.
			foreach(Drawable item in _items)
			{
				item.Visible = false;
				item.Pickable = false;
				item.Parent = null;
			}
			_currentItems.Clear();
			// Cell size is the space left after the gaps, split evenly. For example, Width 100, 2
			// columns and padding 2 give (100 - 2) / 2 = 49.
			int width = (Width - ((_colums-1) * _padding)) / _colums;
			int height = (Height - ((_rows-1) * _padding)) / _rows;
			int itemindex = _page * (_colums * _rows);
			
			for(int x = 0; x < _colums; x++)
			{
				for(int y = 0; y < _rows; y++)
				{
					// Items are ordered row by row, though the loop walks columns; the break ends
					// only the current column.
					int index = _colums * y + x + itemindex;
					if(index >= _items.Count)
						break;
					
					if(_items[index] is GuiSprite)
					{
					(_items[index] as GuiSprite).Width = width;
					(_items[index] as GuiSprite).Height = height;
					}
					
					// Items whose horizontal origin is Right are shifted by one cell width so they
					// line up at the cell's right edge.
					_items[index].X = x * (width + _padding) + (_items[index].HOrigin == HorizontalAlignment.Right ? width : 0);
					_items[index].Y = y * (height + _padding);
					_items[index].Parent = this;
			
					_currentItems.Add(_items[index]);
				}
			}
			
			ItemsVisible = _itemsVisible;
			ItemsPickable = _itemPickable;
			ItemsAlpha = _itemsAlpha;
		}
		
		/// <summary>
		/// Determines wheter the table has more than one page.
		/// </summary>
		/// <returns>Returns 'true' if the table has more than one page otherwise 'false'.</returns>
		public bool HasMultiPages()
		{
			return (Pages > 1);
		}
		
		/// <summary>
		/// Shows the next page if there is one. <br/>
		/// Shown page will start at the first page after the last one.
		/// </summary>
		public void NextPage()
		{
			// Wraps from the last page back to 0. With no items, nothing happens.
			if(Pages > 0)
				SetPage((CurrentPage + 1) % Pages);
		}
		
		/// <summary>
		/// Shows the previuos page if there is one.<br/>
		/// Shown page will start at the last page after the first one.
		/// </summary>
		public void PreviousPage()
		{
			int previousPage = CurrentPage - 1;
			
			// Wraps to the last page. With no items this gives -1, which SetPage rejects.
			if(previousPage < 0)
				previousPage = Pages - 1;
			
			SetPage(previousPage);
		}
		
	
		/// <summary>
		/// Show the page with the given index.
		/// </summary>
		/// <param name="page">The index of the page which is to be shown.</param>
		/// <returns>Return 'true' if the given page was found and set otherwise 'false'.</returns>
		public bool SetPage (int page, bool ease = true)
		{
			// Returns false for an out-of-range page or the page already shown.
			if(page > -1 && page < Pages && page != _page)
			{
				_page = page;
				if(ItemsVisible && ease != false)
				{
						// _page is already changed here, but the items are only laid out again
						// when the fade-out reaches 0.
						AlphaEaser.Ease(1f, 0f, 0.3f);		
				}
				else {
					Refresh();
				}
				return true;
			}
			else 
			
			return false;
		}
		
		internal bool ContainsItem(Drawable item)
		{
			return _items.Contains(item);
		}
		
		internal int IndexOf(Drawable item)
		{
			return _items.IndexOf(item);
		}
	}
}

/*
 * Lists, adds and removes the current character's items by reading and writing item entries in
 * that character's state, inside the game state taken at Start. Start must run and
 * CurrentCharacter must be set first; until then CurrentItems is empty, Contains is false, and Add
 * and Remove do nothing. ItemAdded and ItemRemoved fire only when an entry really changes, so
 * adding an item twice or removing one that is absent raises no event.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The items the current character carries, kept in that character's state; empty while the
    /// inventory is not started.
    /// </summary>
    public class Inventory : GameComponent
    {
        public EventUtil<EventHandler<AssetEventArgs>> ItemAdded = new EventUtil<EventHandler<AssetEventArgs>>();
        public EventUtil<EventHandler<AssetEventArgs>> ItemRemoved = new EventUtil<EventHandler<AssetEventArgs>>();
        public EventUtil<EventHandler> InventoryCharacterChanged = new EventUtil<EventHandler>();

        /// <summary>
        /// Set by Start and cleared by Stop; while it is null, GetCharacterState returns null.
        /// </summary>
        private GameState _state;
        private string _currentCharacter;

        public Inventory(GameContext context)
            : base(context)
        {
        }

        /// <summary>
        /// The id of the character whose items are listed; a change raises
        /// InventoryCharacterChanged.
        /// </summary>
        public string CurrentCharacter
        {
            get { return _currentCharacter; }
            set
            {
                // Strings compare by value, so assigning the same id again raises no event.
                if (_currentCharacter != value)
                {
                    _currentCharacter = value;
                    InventoryCharacterChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Items whose asset is not found are left out.
        /// </summary>
        public IEnumerable<ItemAsset> CurrentItems
        {
            get
            {
                List<ItemAsset> items = new List<ItemAsset>();
                CharacterState state = GetCharacterState();
                if (state != null)
                {
                    foreach (string id in state.ItemIds)
                    {
                        // Ids with no asset, or whose asset is not an ItemAsset, are skipped:
                        // three stored ids with one unknown give two items.
                        ItemAsset item = Asset.Find(id) as ItemAsset;
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }
                }
                return items;
            }
        }

        public void Start()
        {
            // Keeps the game state current at this call; a later replacement of Context.GameState
            // is not seen until Start runs again.
            _state = Context.GameState;
        }

        public void Stop()
        {
            _state = null;
        }

        public bool Contains(ItemAsset item)
        {
            CharacterState state = GetCharacterState();
            return item != null && state != null && state.HasItem(item.Id);
        }

        public void Add(ItemAsset item)
        {
            CharacterState state = GetCharacterState();
            // The HasItem check keeps one entry per id, and ItemAdded fires only for a new item.
            if (state != null && !state.HasItem(item.Id))
            {
                state.AddItem(item.Id);
                ItemAdded.Invoke(this, new AssetEventArgs(item));
            }
        }

        /// <summary>
        /// An item in the hand leaves the hand as well.
        /// </summary>
        public void Remove(ItemAsset item)
        {
            CharacterState state = GetCharacterState();
            if (state != null && state.HasItem(item.Id))
            {
                state.RemoveItem(item.Id);
                // The hand is emptied before ItemRemoved fires, so handlers already see an empty
                // hand.
                if (Context.HandItem == item)
                {
                    Context.HandItem = null;
                }
                ItemRemoved.Invoke(this, new AssetEventArgs(item));
            }
        }

        private CharacterState GetCharacterState()
        {
            // Either missing piece gives null, which every caller treats as an empty inventory.
            if (_state == null || string.IsNullOrEmpty(_currentCharacter))
            {
                return null;
            }
            return _state.GetCharacterState(_currentCharacter);
        }
    }
}

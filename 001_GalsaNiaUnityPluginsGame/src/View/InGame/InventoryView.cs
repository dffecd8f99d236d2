/*
 * Displays the inventory as a paged table of item slots on a bag sprite anchored to the bottom
 * right of the safe frame, and keeps that table in step with the game's inventory. Init builds the
 * elements in a fixed order. OnGameContextChanged then subscribes to the context's inventory,
 * hand-item, dialog and sequence events, which add, remove, select and rebuild slots held in
 * _slots by asset Id. Show and Hide set the _active request and call ShowGui and HideGui, which
 * change what is actually shown and register controller input; dialogs and blocking sequences can
 * hold ShowGui back. An item added while the view is closed plays a fly-in icon animation that
 * ChangeTaget can redirect.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.InputManager;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.Image;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class InventoryView : AbstractScreenView
    {
        /// <summary>
        /// The item icon is 64x64, so it sits inside a 66x66 slot with one pixel to spare on each
        /// side.
        /// </summary>
        private const int ITEM_WIDTH = 64;
        private const int ITEM_HEIGHT = 64;
        private const int SLOT_ROWS = 4;
        private const int SLOT_COLUMS = 4;
        private const int SLOT_WIDTH = 66;
        private const int SLOT_HEIGHT = 66;
        private const int SLOT_PADDING = 1;

        /// <summary>
        /// The constructor only passes its arguments to the base class; Init must run before any
        /// other member, because every handler uses the elements that Init creates.
        /// </summary>
        public InventoryView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            :base(guiElementFactory, guiSystem)
        {
        }

        /// <summary>
        /// This is null until InitCloseButton has run.
        /// </summary>
        public Button CloseButton { get { return _close; } }

        /// <summary>
        /// This is true between Show and Hide, even while a dialog keeps the GUI hidden; it tells
        /// whether the view was requested, not whether it can be seen.
        /// </summary>
        public bool IsActive { get { return _active; } }

        public override void Init()
        {
            // Order matters: the atlas is needed by the background and the close button, and the
            // background must exist before the close button, navigation and content, which are
            // created as its children and take their ZDepth from it.
            InitImageAtlas();
            InitContainer();
            InitBackground();
            InitCloseButton();
            InitNavigation();
            InitContent();
        }
        /// <summary>
        /// This is registered only in controller mode, at priority 50. It pages forward on the
        /// Began state and returns true for every state. Clearing the pick first keeps the pick
        /// from staying on a slot that the page change hides.
        /// </summary>
        private bool OnNextActionHandler(InputProvider.InputAction type, InputManager.InputState state, bool handled)
        {
            if (state == InputManager.InputState.Began)
            {
                if (_content.HasMultiPages())
                {
                    GuiSystem.ClearPicking();
                    _content.NextPage();
                }
            }
            return true;
        }

        private bool OnPrevActionHandler(InputProvider.InputAction type, InputManager.InputState state, bool handled)
        {
            if (state == InputManager.InputState.Began)
            {
                if (_content.HasMultiPages())
                {
                    GuiSystem.ClearPicking();
                    _content.PreviousPage();
                }
            }
            return true;
        }

        private void InitNavigation()
        {
            // Each button is drawn one ZDepth step in front of the background, as the close button
            // and the slots are.
            _next = GuiElementFactory.CreatePropertyBound<Button>(Name + "/Next", _background);
            _next.OnClicked += OnNextClickedHandler;
            _next.ZDepth = _background.ZDepth - 1;

            _prev = GuiElementFactory.CreatePropertyBound<Button>(Name + "/Prev", _background);
            _prev.OnClicked += OnPrevClickedHandler;
            _prev.ZDepth = _background.ZDepth - 1;
        }

        private void InitImageAtlas()
        {
            _itemAtlas = GuiSystem.GetImageAtlas(Name + "/inventory");
        }

        private void InitContainer()
        {
            // Anchor and origin both bottom-right pin the container's bottom-right corner to the
            // same corner of the safe frame.
            _container = GuiElementFactory.Create<Container>(Name + "/Container", GuiSystem.SafeFrame);
            _container.VAnchor = Container.VerticalAlignment.Bottom;
            _container.VOrigin = Container.VerticalAlignment.Bottom;
            _container.HAnchor = Container.HorizontalAlignment.Right;
            _container.HOrigin = Container.HorizontalAlignment.Right;
        }

        private void InitBackground()
        {
            _background = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/Background", _container);
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            // The two true flags are passed unchanged to both fades; only their 0.5 second length
            // is visible here.
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));

            _background.TextureAtlas = _itemAtlas.Atlas;
            _background.SourceRegion = _itemAtlas.GetSourceRect("bag");
            _background.Visible = false;
            _background.Clickable = false;
            // This listens for the end of every background effect group, but
            // OnBackgroundHideDoneHandler acts only on the "hide" group.
            _background.OnEffectDone += OnBackgroundHideDoneHandler;
        }

        private void InitCloseButton()
        {
            _close = GuiElementFactory.CreatePropertyBound<Button>(Name + "/CloseButton", _background);
            _close.StateNames = CLOSE_BUTTON_NAMES;
            _close.ImageAtlas = _itemAtlas;
            _close.ZDepth = _background.ZDepth - 1;
            _close.Visible = false;
        }

        private void InitContent()
        {
            _content = GuiElementFactory.CreatePropertyBound<Table>(Name + "/Content", _background);
            _content.X = 21;
            _content.Y = 62;
            _content.Colums = SLOT_COLUMS;
            _content.Rows = SLOT_ROWS;
            _content.Padding = SLOT_PADDING;
            // (66 + 1) * 4 = 268, so the table is 268 by 268 with four 66-pixel slots and their
            // padding in each direction.
            _content.Width = (SLOT_WIDTH + SLOT_PADDING) * SLOT_COLUMS;
            _content.Height = (SLOT_HEIGHT + SLOT_PADDING) * SLOT_ROWS;
        }

        /// <summary>
        /// This redirects the running fly-in effects of the most recent item added while the view
        /// was closed, so that they finish over 0.5 seconds at the given offset and alpha. Effects
        /// that are null or no longer active are left alone.
        /// </summary>
        private void ChangeTaget(float x, float y, float a)
        {
            if (_xPosEffect != null && _xPosEffect.IsActive())
            {
                _xPosEffect.ChangeTarget(x, 0.5f);
            }
            if (_yPosEffect != null && _yPosEffect.IsActive())
            {
                _yPosEffect.ChangeTarget(y, 0.5f);
            }
            if (_alphaEffect != null && _alphaEffect.IsActive())
            {
                _alphaEffect.ChangeTarget(a, 0.5f);
            }
        }

        public override void Show()
        {
            _active = true;
            UpdateNavButtons();
            ShowGui();
            // Offset 0,0 is the slot's own center, so opening the view during a fly-in brings the
            // icon straight to its slot at full alpha.
            ChangeTaget(0, 0, 1f);
        }

        private void ShowGui()
        {
            // Nothing is shown while a dialog is active or while the GUI is already visible. Show
            // still sets _active, so the dialog and sequence handlers can call this again later.
            if (!_visible && !_dialogSystemActive)
            {
                _visible = true;
                _content.ItemsVisible = true;
                _content.ItemsPickable = true;
                _content.Refresh();
                _background.Show(false);

                // In controller mode these elements cannot be picked by the pointer; picking is
                // driven in code through PickFirstPickable and the page handlers.
                _next.Pickable = !GuiSystem.IsControllerInput();
                _prev.Pickable = !GuiSystem.IsControllerInput();
                _close.Pickable = !GuiSystem.IsControllerInput();
                _background.Pickable = !GuiSystem.IsControllerInput();


               // Every subscription made here is undone in HideGui, which checks the recorded
               // registration rather than the current input mode, so the pairs keep matching.
               if (GuiSystem.IsControllerInput())
                {
                    _controllerRegistered = true;
                    PickFirstPickable();
                    _control.BlockInteraction(BlockOperations.Inventory);
                    GuiSystem.Application.InputManager.RegisterAction(InputProvider.InputAction.NextAction, OnNextActionHandler, 50);
                    GuiSystem.Application.InputManager.RegisterAction(InputProvider.InputAction.PreviousAction, OnPrevActionHandler, 50);
                    GuiSystem.Context.HandItemChanged += OnHandItemChanged;
                    _content.OnPageChanged += PickFirstPickable;
                }
                else
                {
                    // The close button is shown only in pointer mode; with a controller the view
                    // is closed in other ways, for example by taking an item into the hand.
                    _close.Show(false);
                }

            }
        }

        /// <summary>
        /// Picks the first pickable slot on the current page whose item is not the one in the hand.
        /// If every slot fails that test, the pick stays cleared.
        /// </summary>
        private void PickFirstPickable()
        {
            GuiSystem.ClearPicking();
            foreach (var child in _content.CurrentItems)
            {
                if (child is IInteractable && (child as IInteractable).IsPickable() &&
                    (child is ItemAssetButton && (child as ItemAssetButton).ItemAsset != _context.HandItem))
                {
                    GuiSystem.PickDrawable(child as ItemAssetButton);
                    break;
                }
            }
        }

        /// <summary>
        /// This is subscribed only in controller mode. Taking any item into the hand closes the
        /// view, while emptying the hand (NewItem null) leaves it open.
        /// </summary>
        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            if (_visible && args.NewItem != null)
            {
                Hide();
            }
        }

        public override void Hide()
        {
            _active = false;
            // Slots are made unpickable at once, even when the GUI was not visible, so no slot can
            // be picked while the close is pending.
            _content.ItemsPickable = false;
            HideGui();
            // The fly-in is retargeted to its stored offset at alpha 0, so an icon still moving
            // when the view closes goes on fading toward where it was heading.
            ChangeTaget(_xPosTarget, _yPosTarget, 0);
        }

        private void HideGui()
        {
            if (_visible)
            {
                _visible = false;
                // The registration uses the same action, handler and priority 50 as in ShowGui, so
                // the input manager can match the pair.
                if (_controllerRegistered)
                {
                    _controllerRegistered = false;
                    _control.UnblockInteraction(BlockOperations.Inventory);
                    GuiSystem.Application.InputManager.UnRegisterAction(InputProvider.InputAction.NextAction, OnNextActionHandler, 50);
                    GuiSystem.Application.InputManager.UnRegisterAction(InputProvider.InputAction.PreviousAction, OnPrevActionHandler, 50);
                    GuiSystem.Context.HandItemChanged -= OnHandItemChanged;
                    _content.OnPageChanged -= PickFirstPickable;
                    GuiSystem.ClearPicking();
                }
                _background.Hide(false);

            }
        }

        private void OnBackgroundHideDoneHandler(object sender, ItemEventArgs<string> args)
        {
            // Hiding the close button and items only after the background's hide effect ends keeps
            // them drawn while the bag fades out.
            if (args.Value == "hide")
            {
                _close.Hide(false);
                _content.ItemsVisible = false;
            }
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            _context = newContext;
            _control = newControl;
            // The old context is unsubscribed before the new one is subscribed, so the handlers
            // never run for two inventories at once.
            if (oldContext != null)
            {
                oldContext.HandItemChanged -= OnHandItemChangedHandler;
                oldContext.DialogSystem.ActiveChanged -= OnDialogSystemActiveChangedHandler;
                oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
                oldContext.Inventory.ItemAdded -= OnItemAddedHandler;
                oldContext.Inventory.ItemRemoved -= OnItemRemovedHandler;
                oldContext.Inventory.InventoryCharacterChanged -= OnInventoryCharacterChangedHandler;
                _inventory = null;
            }
            if (newContext != null)
            {
                newContext.HandItemChanged += OnHandItemChangedHandler;
                newContext.DialogSystem.ActiveChanged += OnDialogSystemActiveChangedHandler;
                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
                newContext.Inventory.ItemAdded += OnItemAddedHandler;
                newContext.Inventory.ItemRemoved += OnItemRemovedHandler;
                newContext.Inventory.InventoryCharacterChanged += OnInventoryCharacterChangedHandler;
                _inventory = newContext.Inventory;
            }
        }

        private void OnInventoryCharacterChangedHandler(object sender, EventArgs args)
        {
            // The keys are copied to an array first, because RemoveItem removes entries from
            // _slots while this loop runs.
            var startItems = _slots.Keys.ToArray();
            foreach (var item in startItems)
            {
                RemoveItem(item);
            }
            // Slots rebuilt here go through AddItem directly, so they get no add animation and no
            // automatic page change.
            foreach (ItemAsset current in _inventory.CurrentItems)
            {
                ItemAssetButton slot;
                GuiSprite item;
                AddItem(current, out slot, out item);
            }

            UpdateNavButtons();
        }

        private void OnItemAddedHandler(object sender, AssetEventArgs args)
        {
            ItemAsset itemAsset = args.Asset as ItemAsset;
            ItemAssetButton slot;
            GuiSprite item;
            AddItem(itemAsset, out slot, out item);

            if (GuiElementFactory.Application.ApplicationState == ApplicationState.Ingame)
            {
                // Each page holds Rows * Colums = 16 slots. With CurrentPage 0, adding the 17th
                // item gives 17 > 16, and the table jumps to the last page so the new slot is on
                // screen.
                if (_slots.Count > ((_content.CurrentPage + 1) * _content.Rows * _content.Colums))
                {
                    _content.SetPage((_content.Pages - 1), true);
                }

                if (_active)
                {
                    // While the view is open, the icon grows from 0 to 64x64 and fades in over 0.5
                    // seconds.
                    item.AddEffect("add", new EaseEffect("Width", 0, ITEM_WIDTH, 0.5f));
                    item.AddEffect("add", new EaseEffect("Height", 0, ITEM_HEIGHT, 0.5f));
                    item.AddEffect("add", EffectFactory.AlphaFadeIn(0.5f, false, false));
                    item.StartEffect("add");
                }
                else
                {
                    // The icon is centered in its slot, so this offset moves it to the center of
                    // the table. For a slot at X 0 with width 66: 268/2 - 0 - 66/2 = 134 - 33 =
                    // 101, with integer division.
                    int posX = ((_content.Width / 2) - slot.X - (slot.Width / 2));
                    int posY = ((_content.Height / 2) - slot.Y - (slot.Height / 2));
                    _xPosTarget = posX;
                    _yPosTarget = posY + 180;
                    // X eases from 200 left of that point back to it over one second, while the
                    // alpha fades out over 1.5 seconds. The effects are kept in fields so Show and
                    // Hide can retarget them; a later add replaces them, so only the newest icon
                    // can be redirected.
                    _xPosEffect = new EaseEffect("X", posX - 200, _xPosTarget, 1f);
                    item.AddEffect("add", _xPosEffect);
                    _yPosEffect = new EaseEaseEffect("Y", posY + 50, posY - 200, 0.5f, posY + 50, _yPosTarget, 1f);
                    item.AddEffect("add", _yPosEffect);
                    _alphaEffect = EffectFactory.AlphaFadeOut(1.5f, false, false);
                    item.AddEffect("add", _alphaEffect);
                    item.StartEffect("add");

                    item.Visible = true;
                }
                // OnAddEffectDone removes itself from the item when the "add" group ends, in both
                // branches.
                item.OnEffectDone += OnAddEffectDone;

            }

            UpdateNavButtons();
        }

        private void OnAssetItemVisualStateChanged(object sender, EventArgs args)
        {
            if (sender is ItemAsset)
            {
                ItemAsset itemAsset = (sender as ItemAsset);
                // The icon sprite is the slot's first child, as AddItem creates it. The asset must
                // still have a slot here, which RemoveItem ensures by unsubscribing before it
                // drops the slot.
                GuiSprite itemSprite = _slots[itemAsset.Id].Children.First() as GuiSprite;
                itemSprite.TextureAtlas = GuiSystem.GetInventoryIcon(itemAsset);

            }
        }

        private void AddItem(ItemAsset itemAsset, out ItemAssetButton slot, out GuiSprite item)
        {
            // The subscription is undone in RemoveItem, which reads the asset back from the slot.
            itemAsset.VisualStateChanged += OnAssetItemVisualStateChanged;
            slot = CreateSlot(itemAsset.Id);
            slot.SetItemAsset(itemAsset);

            item = GuiElementFactory.Create<GuiSprite>(Name + "/Item(" + itemAsset.Id + ")", slot);
            item.Pickable = false;
            // Icons added while the view is closed start hidden; ShowGui and Refresh make the
            // table's items visible again.
            item.Visible = _active;
            item.VAnchor = Container.VerticalAlignment.Center;
            item.VOrigin = Container.VerticalAlignment.Center;
            item.HAnchor = Container.HorizontalAlignment.Center;
            item.HOrigin = Container.HorizontalAlignment.Center;
            item.ZDepth = slot.ZDepth - 1;
            item.TextureAtlas = GuiSystem.GetInventoryIcon(itemAsset);
            item.Width = ITEM_WIDTH;
            item.Height = ITEM_HEIGHT;
        }

        private void UpdateNavButtons()
        {
            // The paging buttons appear only when the table reports more than one page and the
            // view has been requested.
            bool enabled = (_content.Pages > 1 && _active);
            _next.Visible = enabled;
            _next.Pickable = enabled;
            _prev.Visible = enabled;
            _prev.Pickable = enabled;
        }

        private void OnAddEffectDone(object sender, ItemEventArgs<string> args)
        {
            GuiSprite sprite = sender as GuiSprite;
            // Clears all fly-in state, so later Show and Hide calls find no active effects to
            // retarget, and snaps the icon back to its slot center with the current visibility.
            _xPosTarget = 0;
            _yPosTarget = 0;
            _xPosEffect = null;
            _yPosEffect = null;
            _alphaEffect = null;

            sprite.Visible = _visible;
            sprite.X = 0;
            sprite.Y = 0;
            sprite.RemoveEffectGroup(args.Value);
            sprite.OnEffectDone -= OnAddEffectDone;
        }

        static string[] SLOT_STATE_NAMES = new string[] { "slot_n", "slot_s", "slot_a" };
        static string[] CLOSE_BUTTON_NAMES = new string[] { "bx_n", "bx_s", "bx_a" };
        private ItemAssetButton CreateSlot(string assetId)
        {
            ItemAssetButton slot = GuiElementFactory.Create<ItemAssetButton>(Name + "/Slot(" + assetId + ")", _content);
            // The slot is added and the table refreshed before size and state names are set.
            _content.AddItem(slot);
            _content.Refresh();
            slot.StateNames = SLOT_STATE_NAMES;
            slot.ImageAtlas = _itemAtlas;
            slot.Width = SLOT_WIDTH;
            slot.Height = SLOT_HEIGHT;
            slot.DefaultSize = new Vector2(SLOT_WIDTH, SLOT_HEIGHT);
            slot.ZDepth = _background.ZDepth - 1;
            slot.Clickable = false;
            // Dictionary.Add throws on a duplicate key, so each asset Id can have only one slot at
            // a time.
            _slots.Add(assetId, slot);
            return slot;
        }

        private void OnHandItemChangedHandler(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            ItemAsset oldItem = args.OldItem;
            ItemAsset newItem = args.NewItem;
            // The slot of the item leaving the hand is unselected; in controller mode it also gets
            // the pick if nothing else is picked.
            if (oldItem != null && _slots.ContainsKey(oldItem.Id))
            {
                _slots[oldItem.Id].Unselect();
                if (GuiSystem.IsControllerInput() && !GuiSystem.HasPicks())
                {
                    GuiSystem.PickDrawable(_slots[oldItem.Id]);
                }
            }
            if (newItem != null && _slots.ContainsKey(newItem.Id))
            {
                _slots[newItem.Id].Select();
                if (GuiSystem.IsControllerInput())
                {
                    PickFirstPickable();
                }

            }
        }

        /// <summary>
        /// The table is refreshed even when no slot exists for the removed asset.
        /// </summary>
        private void OnItemRemovedHandler(object sender, AssetEventArgs args)
        {
            string assetId = args.Asset.Id;
            if (_slots.ContainsKey(assetId))
            {
                RemoveItem(assetId);
            }
            _content.Refresh();
        }

        private void RemoveItem(string assetId)
        {
            ItemAssetButton slot = _slots[assetId];
            if (slot.ItemAsset != null)
            {
                slot.ItemAsset.VisualStateChanged -= OnAssetItemVisualStateChanged;
            }
            // If the removed slot holds the controller pick, the pick moves to the slot just
            // before it. For example, if IndexOf gives 3, the counter reaches 0 on the third item,
            // at index 2. A slot at index 0 hands the pick to no one.
            if (GuiSystem.IsControllerInput() && GuiSystem.HasPicks() && GuiSystem.IsPicked(slot) )
            {
                int currentIndex = _content.IndexOf(slot);
                if (currentIndex > 0)
                {
                    foreach (Drawable child in _content.Items)
                    {
                        currentIndex--;
                        if (currentIndex == 0)
                        {
                            GuiSystem.PickDrawable(child);
                            break;
                        }
                    }
                }
            }
            _content.RemoveItem((Drawable)slot);
            // The children (the icon sprite) are destroyed before the slot itself, and the _slots
            // entry is dropped last.
            foreach (Container child in slot.Children)
            {
                if (child is Drawable)
                {
                    GuiElementFactory.Destroy(child as Drawable);
                }
            }
            GuiElementFactory.Destroy(slot);
            _slots.Remove(assetId);
        }

        private void OnDialogSystemActiveChangedHandler(object sender, GalsaNia.Game.Core.Events.DialogSystemActiveChangedEventArgs e)
        {
            _dialogSystemActive = e.Active;
            if (_active)
            {
                // With a controller, a dialog fully closes the view, which also clears _active.
                // With a pointer, only the GUI is hidden, so the view comes back when the dialog
                // ends, unless a sequence is still blocking.
                if (_dialogSystemActive)
                {
                    if (GuiSystem.IsControllerInput())
                    {
                        Hide();
                    }
                    else
                    {
                        HideGui();
                    }
                }
                else
                {
                    if (!_sequencePlayerBlocking)
                    {
                        ShowGui();
                    }
                }
            }
        }

        private void OnSequencePlayerBlockingChanged(object sender, GalsaNia.Game.Core.Events.SequencePlayerBlockingChangedEventArgs e)
        {
            _sequencePlayerBlocking = e.Blocking;
            // A blocking sequence stops clicks on the background but does not hide the view; when
            // the block ends, a requested view is shown again if no dialog is active.
            _background.Clickable = !e.Blocking;
            if (_active && !_sequencePlayerBlocking && !_dialogSystemActive)
            {
                ShowGui();
            }
        }

        private void OnNextClickedHandler(object sender, EventArgs args)
        {
            _content.NextPage();
        }

        private void OnPrevClickedHandler(object sender, EventArgs args)
        {
            _content.PreviousPage();
        }

        private bool _active = false;
        private bool _visible = false;
        /// <summary>
        /// This records whether ShowGui made the controller subscriptions, so HideGui undoes
        /// exactly those even if the input mode changed in between.
        /// </summary>
        private bool _controllerRegistered = false;
        private bool _dialogSystemActive = false;
        private bool _sequencePlayerBlocking = false;
        private Inventory _inventory;
        private GameContext _context;
        private UnityGameControl _control;
        /// <summary>
        /// This maps each asset Id to the slot that shows it, and it is the only record of which
        /// items have slots.
        /// </summary>
        private Dictionary<string, ItemAssetButton> _slots = new Dictionary<string, ItemAssetButton>();
        private Container _container;
        private GuiSprite _background;
        private Button _close;
        private Button _next;
        private Button _prev;
        private Table _content;
        private ImageAtlas _itemAtlas;
        /// <summary>
        /// These hold the offset the newest fly-in icon returns to when the view closes
        /// mid-animation; OnAddEffectDone resets them to 0.
        /// </summary>
        private float _yPosTarget;
        private float _xPosTarget;
        private EaseEffect _xPosEffect;
        private EaseEaseEffect _yPosEffect;
        private EaseEffect _alphaEffect;
    }
}

/*
 * Shows the in-game menu and inventory buttons at the screen edge and hides them while a dialog is
 * active. Enable and Disable gate Show, and the change events of the dialog system and the
 * sequence player call Show and Hide through two stored flags. The inventory button and the
 * inventory view's own close button both toggle the inventory view and refresh the tooltip key.
 * Under controller input, small action sprites are parented to the buttons and the buttons are
 * made unpickable on show.
 */
using System;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class EdgeMenuView : AbstractScreenView
    {
        private bool _active;
        /// <summary>
        /// Starts true, so Show does nothing until Hide has run once.
        /// </summary>
        private bool _visible = true;

        private const float FADE_IN_TIME = 0.3f;
        private const float FADE_OUT_TIME = 0.3f;

        private Button _menu;
        private Button _inventory;
		private GuiSprite _inventoryAction;
		private GuiSprite _menuAction;

		private bool _dialogSystemActive;
		private bool _sequencePlayerBlocking;

        /// <summary>
        /// Must be set through InventoryView before Init, since InitInventoryButton and
        /// UpdateToolTips dereference it.
        /// </summary>
        private InventoryView _inventoryView;

        public EdgeMenuView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem)
        {
            // empty
        }

        public InventoryView InventoryView
        {
            set
            {
                _inventoryView = value;
            }
        }

        public override void Init()
        {
            // Buttons come first because the action sprites are created as their children, and
            // UpdateControllerGui and UpdateToolTips read these elements.
            InitMenuButton();
            InitInventoryButton();
            InitInventoryAction();
            InitMenuAction();
            UpdateControllerGui();
            UpdateToolTips();
        }

        public void Enable()
        {
            _active = true;
        }

        public void Disable()
        {
            _active = false;
            // Disable also hides the buttons. Enable does not show them, so they reappear only at
            // the next event that calls Show.
            Hide();
        }

        private void UpdateControllerGui()
        {
            if (GuiSystem.IsControllerInput())
            {
                // Under controller input the action sprites are attached to their buttons;
                // otherwise they are detached.
                _menuAction.Parent = _menu;
                _inventoryAction.Parent = _inventory;
            }
            else
            {
                _menuAction.Parent = null;
                _inventoryAction.Parent = null;
            }
        }

        private void InitMenuButton()
        {
            _menu = GuiElementFactory.CreatePropertyBound<Button>(Name + "/MenuButton", GuiSystem.SafeFrame);
            _menu.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_IN_TIME, true, true));
            _menu.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_OUT_TIME, true, true));
            // One ZDepth below the in-game layer's value; each action sprite then goes one below
            // its button.
            _menu.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 1;
            _menu.OnClicked += OnMenuButtonClickedHandler;
        }

        private void InitMenuAction()
        {
            _menuAction = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/MenuAction", _menu);
            _menuAction.ZDepth = _menu.ZDepth - 1;
        }

        private void InitInventoryButton()
        {
            _inventory = GuiElementFactory.CreatePropertyBound<Button>(Name + "/InventoryButton", GuiSystem.SafeFrame);
            _inventory.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_IN_TIME, true, true));
            _inventory.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_OUT_TIME, true, true));
            _inventory.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) - 1;
            _inventory.OnClicked += OnInventoryButtonClickedHandler;
            // The inventory view's close button shares this toggle handler, so closing from either
            // place updates the tooltip.
            _inventoryView.CloseButton.OnClicked += OnInventoryButtonClickedHandler;
        }

        private void InitInventoryAction()
        {
            _inventoryAction = GuiElementFactory.CreatePropertyBound<GuiSprite>(Name + "/InventoryAction", _inventory);
            _inventoryAction.ZDepth = _inventory.ZDepth - 1;
        }

        private void OnMenuButtonClickedHandler(object sender, EventArgs args)
        {
            if (MayTriggerAction())
            {
                GuiSystem.Application.SetApplicationState(ApplicationState.IngameMenu);
            }
        }

        private void OnInventoryButtonClickedHandler(object sender, EventArgs args)
        {
            // Toggles based on the view's IsActive, then refreshes the tooltip to match the new
            // state.
            if (!_inventoryView.IsActive)
            {
                _inventoryView.Show();
            }
            else
            {
                _inventoryView.Hide();
            }
            UpdateToolTips();
        }

        internal void UpdateToolTips()
        {
            // The key is chosen after the toggle, so it names the next action: "inventory_close"
            // while the inventory is open.
            _inventory.ToolTipLocaKey = (_inventoryView.IsActive ? "inventory_close" : "inventory_open");
        }

		#region Event Handling

		// Register change listeners.
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

			// Unregister from current GameContext if any.
			if (oldContext != null)
			{
				// Unsubscribes from the old context's systems before subscribing to the new one.
				oldContext.DialogSystem.ActiveChanged -= OnDialogSystemActiveChanged;
				oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
			}
			
			// Register to new GameContext if any.
			if (newContext != null)
			{
				newContext.DialogSystem.ActiveChanged += OnDialogSystemActiveChanged;
				newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
			}
		}

		// Handle show/hide based on system states.
		private void OnDialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e)
		{
			_dialogSystemActive = e.Active;
			if (_dialogSystemActive)
			{
				// An active dialog hides the buttons. When the dialog ends, they return only if
				// the sequence player is not blocking.
				Hide();
			}
			else if (!_sequencePlayerBlocking)
			{
				Show();
			}
		}

		// Handle show/hide based on system states.
		private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
		{
			_sequencePlayerBlocking = e.Blocking;
			// Becoming blocking only records the flag and hides nothing itself. Unblocking shows
			// the buttons when no dialog is active.
			if (!_sequencePlayerBlocking && !_dialogSystemActive)
			{
				Show();
			}
		}

		#endregion // Event Handling

		public override void Show()
        {
			// Requires Enable to have been called, the buttons to be hidden, and no active dialog;
			// the blocking flag is not checked here.
			if (_active && !_visible && !_dialogSystemActive)
            {
                _menu.Show(false);
                _inventory.Show(false);
                // The buttons become pickable only for non-controller input, checked again on each
                // show.
                _menu.Pickable = !GuiSystem.IsControllerInput();
                _inventory.Pickable = !GuiSystem.IsControllerInput();
                _visible = true;
            }
        }

        public override void Hide()
        {
            if (_visible)
            {
                _menu.Hide(false);
                _inventory.Hide(false);
                _visible = false;
            }
        }
    }
}

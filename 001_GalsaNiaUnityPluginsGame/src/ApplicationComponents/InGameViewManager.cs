/*
 * Creates the in-game views once at Init and links the edge menu to the inventory. It registers
 * escape, back, inventory and hotspot input handlers at priority 50. Which views are visible is
 * recomputed from the application state whenever that state changes, the game context or control
 * changes, or the current control reports an interactability change. While the control forbids
 * in-game interaction, every view is hidden regardless of state. The inventory and hotspot
 * handlers report the input as handled when they act in-game; the escape and back handlers always
 * return false.
 */
using GalsaNia.UnityPlugins.Game.View.InGame;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// Loads and manages all views relevant for the ingame-gameplay.
	/// </summary>
	[RequireApplicationComponent(typeof(InputManager))]
	public class InGameViewManager : AbstractScreenViewManager
	{
		public MouseOverTextView MouseOverTextView { get; private set; }
		public SpokenTextView SpokenTextView { get; private set; }
		public RetroTextView RetroTextView { get; private set; }
		public DialogView DialogView { get; private set; }
		public EdgeMenuView EdgeMenuView { get; private set; }
		public InventoryView InventoryView { get; private set; }
		public HotspotView HotspotView { get; private set; }
		public OnScreenTextView OnScreenTextView { get; private set; }
		public PartyView PartyView { get; private set; }

		public InGameViewManager(AbstractGameApplication application)
			: base(application)
		{
		}
		/// <summary>
		/// The views must exist before EdgeMenuView receives the inventory and before input
		/// handlers that reference them are registered; base.Init runs after all of this.
		/// </summary>
		override public void Init()
		{
			MouseOverTextView = CreateView<MouseOverTextView>();
			SpokenTextView = CreateView<SpokenTextView>();
			RetroTextView = CreateView<RetroTextView>();
			DialogView = CreateView<DialogView>();
			InventoryView = CreateView<InventoryView>();
			HotspotView = CreateView<HotspotView>();
			EdgeMenuView = CreateView<EdgeMenuView>();
			OnScreenTextView = CreateView<OnScreenTextView>();
            PartyView = CreateView<PartyView>();
			EdgeMenuView.InventoryView = InventoryView;
			RegisterInputActions();
			base.Init();
		}
		public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{
			ShowRequiredViews(newState);
		}
		/// <summary>
		/// The interaction check comes first, so a blocked game hides everything even in the Ingame
		/// state. The main menu only disables the edge menu and clears on-screen text, leaving
		/// other views as they are.
		/// </summary>
		private void ShowRequiredViews(ApplicationState newState)
		{
			if (Application.GameControl != null && !Application.GameControl.MayInteract(BlockOperations.Ingame))
			{
				HideAllViews();
				return;
			}
			switch (newState)
			{
				case ApplicationState.Ingame:
					EdgeMenuView.Enable();
					EdgeMenuView.Show();
					SpokenTextView.Show();
					RetroTextView.Show();
					OnScreenTextView.Show();
					DialogView.Show();
                    PartyView.ShowIfRequired();
					break;
				case ApplicationState.MainMenu:
					EdgeMenuView.Disable();
					OnScreenTextView.Clear();
					break;
				default:
					HideAllViews();
					break;
			}
		}
		/// <summary>
		/// The handler is moved from the old control to the new one, so only the current control's
		/// interactability changes refresh the views.
		/// </summary>
		public override void OnGameContextChanged(GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			if (oldContext != null)
			{
				oldControl.InteractableChanged -= OnInteractableChanged;
			}
			if (newContext != null)
			{
				newControl.InteractableChanged += OnInteractableChanged;
			}
			if (newControl != null)
			{
				ShowRequiredViews(Application.ApplicationState);
			}
		}
		/// <summary>
		/// Reapplies the current application state rather than a new one, because only the
		/// permission to interact has changed.
		/// </summary>
		private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
		{
			ShowRequiredViews(Application.ApplicationState);
		}
		public override void OnSceneChangeRequested(SceneChange.SceneChangeRequest request, SceneChange.SceneChangeActions actions)
		{
			base.OnSceneChangeRequested(request, actions);
			InventoryView.Hide();
		}

		private void RegisterInputActions()
		{
			Application.InputManager.RegisterAction(InputProvider.InputAction.EscapeAction, OnEscapeActionHandler, 50);
			Application.InputManager.RegisterAction(InputProvider.InputAction.BackAction, OnBackActionHandler, 50);
			Application.InputManager.RegisterAction(InputProvider.InputAction.InvetoryAction, OnInventoryActionHandler, 50);
			Application.InputManager.RegisterAction(InputProvider.InputAction.HotspotAction, OnHotspotActionHandler, 50);
		}

		/// <summary>
		/// Toggles between Ingame and IngameMenu on key press only. It is ignored while the book
		/// view blocks, a scene loads or the curtain is down. It always returns false, so it never
		/// claims the action.
		/// </summary>
		private bool OnEscapeActionHandler(InputProvider.InputAction action, InputManager.InputState inputState, bool handled)
		{
			if (!handled)
			{
				if (Application.ApplicationState == ApplicationState.Ingame ||
					Application.ApplicationState == ApplicationState.IngameMenu)
				{

					if (inputState == InputManager.InputState.Activated &&
						!Application.BookView.IsBlocking() &&
						!Application.SceneManager.IsLoading &&
						!Application.GuiSystem.Curtain.IsDown)
					{

						if (Application.ApplicationState == ApplicationState.Ingame)
						{
							Application.SetApplicationState(ApplicationState.IngameMenu);
						}
						else if (Application.ApplicationState == ApplicationState.IngameMenu)
						{
							Application.SetApplicationState(ApplicationState.Ingame);
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Unlike escape, back only leaves the in-game menu and never opens it.
		/// </summary>
		private bool OnBackActionHandler(InputProvider.InputAction action, InputManager.InputState inputState, bool handled)
		{
			if(!handled && 
				Application.ApplicationState == ApplicationState.IngameMenu && 
				inputState == InputManager.InputState.Activated &&
				!Application.BookView.IsBlocking() &&
				!Application.SceneManager.IsLoading &&
				!Application.GuiSystem.Curtain.IsDown ) {
				Application.SetApplicationState(ApplicationState.Ingame);
			}
			
			return false;
		}
		private bool OnInventoryActionHandler(InputProvider.InputAction action, InputManager.InputState inputState, bool handled)
		{
			// Toggle the inventory. Gamepad alternative for the Inventory button of EdgeMenuView,
			// Keyboard alternative for drag & drop interface of inventory
			if (!handled && inputState == InputManager.InputState.Activated && Application.GameControl != null)
			{
				if (Application.ApplicationState == ApplicationState.Ingame)
				{
					// When inventory interaction is blocked, the press hides the inventory even if
					// it was already hidden. The tooltips and mouse-over text are refreshed
					// afterwards because they depend on whether the inventory is open.
					if (!InventoryView.IsActive && Application.GameControl.MayInteract(BlockOperations.Inventory))
					{
						InventoryView.Show();
					}
					else
					{
						InventoryView.Hide();
					}

                    EdgeMenuView.UpdateToolTips();
                    MouseOverTextView.UpdateMouseOverText();
                    return true;
				}
			}
			return false;
		}
		private bool OnHotspotActionHandler(InputProvider.InputAction action, InputManager.InputState inputState, bool handled)
		{
			// Gamepad toggles the hotspot display, otherwise it is shown while the key is held.
			if (!handled)
			{
				if (Application.ApplicationState == ApplicationState.Ingame
					&& Application.GameControl != null
					&& Application.GameControl.MayInteract())
				{

                    // With a controller, each press toggles. With keyboard or mouse, the view
                    // follows the key, shown on press and hidden on release.
                    if (Application.InputManager.IsController())
                    {
                        if (inputState == InputManager.InputState.Activated)
                        {
                            if (!HotspotView.IsActive)
                            {
                                HotspotView.Show();
                            }
                            else
                            {
                                HotspotView.Hide();
                            }
                        }
                    }
                    else
                    {
                        if (inputState == InputManager.InputState.Activated)
                        {
                            HotspotView.Show();
                        }
                        else if (inputState == InputManager.InputState.Deactivated)
                        {
                            HotspotView.Hide();
                        }
                    }

                    // Claims every input state in-game, including states that changed nothing, so
                    // lower-priority handlers do not see hotspot input.
                    return true;
				}
			}
			return false;
		}
	}
}

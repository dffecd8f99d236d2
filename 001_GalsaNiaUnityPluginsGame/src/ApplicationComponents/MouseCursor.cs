/*
 * Picks and shows the mouse cursor image and draws the held item's icon next to the pointer. Init
 * loads one texture per cursor style and applies the default style. Game context events, sequence
 * blocking changes and application state changes then choose the style that SetCursorStyle passes
 * to UnityEngine.Cursor. OnUpdate runs each frame only while the cursor is enabled: it moves the
 * held item icon with the pointer and switches between Default and Selected over pickable GUI
 * elements. On a controller the icon is instead anchored bottom-right and wobbles in a loop.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;
using Screen = UnityEngine.Screen;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// Application component responsible for handling mouse cursor related topics.
	/// Can draw a texture as mouse cursor (emulates hardware cursor)
	/// </summary>
	[RequireApplicationComponent(typeof(GuiSystem))]
	public class MouseCursor : AbstractApplicationComponent
	{
        /// <summary>
        /// Used as the duration of each wobble effect on the held item icon.
        /// </summary>
        private const float FADE_IN_TIME = 0.3f;
        private const float FADE_OUT_TIME = 0.3f;
        private const float FADE_FROM = 0f;
        private const float FADE_TO = 1f;
        /// <summary>
        /// Pixels added to the pointer's X and Y so the icon sits below and right of it; a pointer
        /// at (400,300) puts the icon at (420,320).
        /// </summary>
        private const int HAND_ITEM_OFFSET = 20;
        /// <summary>
        /// Passed with 128 to the wobble effects as the value range for the icon's Width and
        /// Height.
        /// </summary>
        private const int SIZE = 64;

        
        /// <summary>
        /// Created only by InitSoftwareCursor; while it is null, UpdateCursor does nothing.
        /// </summary>
        private GuiSprite _softwareMouseCursor;
        /// <summary>
        /// Undefined is the enum's zero value and has no texture entry.
        /// </summary>
        public enum MouseCursorType
        {
            Undefined = 0,
            Default = 101,
            Examine = 102,
            Leave = 103,
            Selected = 104,
            Skip = 105,
            Take = 106,
            Use = 107,
            Wait = 108,
            Talk = 109,
            UsedBy = 110,
        }
        /// <summary>
        /// Not initialised, so it starts as Undefined; the first SetCursorStyle call with any other
        /// style therefore applies even without force.
        /// </summary>
        private MouseCursorType _activeCursor;
        /// <summary>
        /// Maps each style to a texture name under GUI/Cursor/; Selected and UsedBy share the same
        /// name, and Undefined has no entry.
        /// </summary>
        protected Dictionary<MouseCursorType, string> _cursorTextureNames = new Dictionary<MouseCursorType, string>()
        {
            { MouseCursorType.Default, "cursor_default" }, 
            { MouseCursorType.Examine, "cursor_examine" },
            { MouseCursorType.Skip, "cursor_skip" }, 
            { MouseCursorType.Take, "cursor_take" }, 
            { MouseCursorType.Use, "cursor_use" },
            { MouseCursorType.UsedBy, "cursor_useby" },
            { MouseCursorType.Wait, "cursor_wait" },
            { MouseCursorType.Talk, "cursor_talk" },
            { MouseCursorType.Leave, "cursor_exit" },
            { MouseCursorType.Selected, "cursor_useby" }
        };
        /// <summary>
        /// Filled by Init. SetCursorStyle applies a texture only for keys present here, so a style
        /// change made before Init updates _activeCursor but leaves the system cursor unchanged.
        /// </summary>
        private Dictionary<MouseCursorType, Texture> _cursorTextures = new Dictionary<MouseCursorType, Texture>();

        /// <summary>
        /// Backing field for the lazily created _HandItem property; other code reads the property,
        /// not this field.
        /// </summary>
        private GuiSprite _handItem;

		/// <summary>
		/// Guards Enable and Disable, so repeating either call has no effect.
		/// </summary>
		private bool _enabled = true;


        /// <summary>
        /// Gets a value indicating whether the hardware cursor is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if the hardware cursor is supported; otherwise, <c>false</c>.
        /// </value>
		public bool HardwareCursorSupported { 
			get { return true; } // there is no way to check this... or is there?
		}

        /// <summary>
        /// Converts the input manager's cursor position to GUI screen coordinates through
        /// TargetToScreen. It returns null when no position is reported, and callers check for null
        /// before reading Value.
        /// </summary>
        public Vector2? Position
        {
            get
            {
                Vector2 position;
                return Application.InputManager.CursorPosition.HasValue
                    ? Application.InputManager.CursorPosition.HasValue
                        ? (Vector2?)Application.GuiSystem.Screen.TargetToScreen(Application.InputManager.CursorPosition.Value)
                        : null
                    : null;
            }
        } 

		/// <summary>
		/// Used by UpdateCursorStyle to map the hovered item's interaction mode to a style. Enter
		/// maps to Leave (the exit texture), while Leave maps to Default.
		/// </summary>
		private Dictionary<InteractionMode, MouseCursorType> _cursorStyles = new Dictionary<InteractionMode, MouseCursorType>() {
			{InteractionMode.None, 		MouseCursorType.Default},
			{InteractionMode.Examine, 	MouseCursorType.Examine},
			{InteractionMode.Take, 		MouseCursorType.Take},
			{InteractionMode.Use, 		MouseCursorType.Use},
			{InteractionMode.UsedBy, 	MouseCursorType.UsedBy},
			{InteractionMode.Talk, 		MouseCursorType.Talk},
			{InteractionMode.Enter, 	MouseCursorType.Leave},
			{InteractionMode.Leave, 	MouseCursorType.Default}
		};
		private MouseCursorType _requiredCursorStyle = MouseCursorType.Default;
		
		public MouseCursor(AbstractGameApplication application) : base(application)
		{
		}

		/// <summary>
		/// Set up the hardware cursor
		/// </summary>
		public override void Init()
		{ 
			if (!HardwareCursorSupported)
			{
				InitSoftwareCursor();
			}
			// Loads each texture by name; for example, Default loads "GUI/Cursor/cursor_default".
			foreach (KeyValuePair<MouseCursorType, string> pair in _cursorTextureNames)
			{
				_cursorTextures[pair.Key] = Application.ResourceManager.GetResource<Texture2D>("GUI/Cursor/" + pair.Value);
			}
			// Applies even without force, because _activeCursor is still Undefined here.
			SetCursorStyle(MouseCursorType.Default, false);
            // Sets the icon's anchoring for the current input device before the base
            // initialisation runs.
            UpdateControllerHandItem();
            base.Init();
		}

	    /// <summary>
	    /// On a controller, anchors the icon bottom-right at offset (-355,-100), adds Width and
	    /// Height wobble effects and subscribes OnEffectDoneHandler to loop them. Otherwise it
	    /// anchors the icon top-left, so the pointer coordinates from UpdateHandItem apply, and
	    /// removes the handler and the wobble group.
	    /// </summary>
	    protected void UpdateControllerHandItem()
	    {
            if (Application.InputManager.IsController())
            {
                _HandItem.VAnchor = Container.VerticalAlignment.Bottom;
                _HandItem.VOrigin = Container.VerticalAlignment.Center;
                _HandItem.HAnchor = Container.HorizontalAlignment.Right;
                _HandItem.HOrigin = Container.HorizontalAlignment.Center;
                _HandItem.X = -355;
                _HandItem.Y = -100;

                _HandItem.AddEffect("wobble", new EaseEaseEffect("Width", SIZE, 128, FADE_IN_TIME, SIZE, SIZE, 0.5f));
                _HandItem.AddEffect("wobble", new EaseEaseEffect("Height", SIZE, 128, FADE_IN_TIME, SIZE, SIZE, 0.5f));
                _HandItem.OnEffectDone += OnEffectDoneHandler;
            }
            else
            {
                _HandItem.VAnchor = Container.VerticalAlignment.Top;
                _HandItem.VOrigin = Container.VerticalAlignment.Top;
                _HandItem.HAnchor = Container.HorizontalAlignment.Left;
                _HandItem.HOrigin = Container.HorizontalAlignment.Left;
                _HandItem.OnEffectDone -= OnEffectDoneHandler;
                _HandItem.RemoveEffectGroup("wobble");
            }
	    }
		
		/// <summary>
		/// Enables the mouse cursor.
		/// </summary>
		public virtual void Enable()
		{
			// Outside mouse and keyboard input the call is ignored and the cursor stays disabled.
			if (Application.Config.Data.Input == Config.InputType.MouseKeyboard)
			{				
				if (!_enabled)
				{
				    UpdateControllerHandItem();
					_enabled = true;
					ShowHandItem();
					Screen.showCursor = true;
					// Force reapplies the last style's texture even though _activeCursor has not
					// changed.
					SetCursorStyle(_activeCursor, true);
				}
			}
		}
		
		/// <summary>
		/// Disables the mouse cursor.
		/// </summary>
		public virtual void Disable()
		{
            // Unlike Enable, this does not check the input type.
            if (_enabled)
			{
                UpdateControllerHandItem();
                HideHandItem();
				_enabled = false;
				Screen.showCursor = false;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this mouse cursor is enabled.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </returns>
		public bool IsEnabled()
		{
			return _enabled;
		}

        /// <summary>
        /// Initializes the software cursor.
        /// </summary>
        private void InitSoftwareCursor()
        {
            // Centres the sprite on the current resolution, so 1920x1080 gives (960,540). It is
            // not pickable, so it never intercepts picks, and the system cursor stays visible only
            // in the editor.
            _softwareMouseCursor = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("MouseCurser/SoftwareMouseCursor", Application.GuiSystem.SafeFrame);
            _softwareMouseCursor.X = Application.CurrentResolution.width / 2;
            _softwareMouseCursor.Y = Application.CurrentResolution.height / 2;
            _softwareMouseCursor.Pickable = false;
            Screen.showCursor = UnityEngine.Application.isEditor;
        }

        /// <summary>
        /// Sets the cursor style.
        /// </summary>
        /// <param name="cursor">The cursor style.</param>
        /// <param name="force">Whether to apply the style even if it is already active.</param>
        protected void SetCursorStyle(MouseCursorType cursor, bool force = false)
        {
            // A repeated style is skipped unless force is set.
            if (_activeCursor != cursor || force)
            {
                _activeCursor = cursor;
                
                if (_cursorTextures.ContainsKey(_activeCursor))
                {
                    Texture texture = _cursorTextures[_activeCursor];
                    // Vector2.zero puts the hotspot at the texture's top-left corner, and
                    // CursorMode.Auto lets Unity pick hardware or software rendering.
                    UnityEngine.Cursor.SetCursor(_cursorTextures[_activeCursor] as Texture2D, Vector2.zero, CursorMode.Auto);
                } 
            }
        }

        public MouseCursorType GetActiveCursorStyle()
        {
            return _activeCursor;
        }

        /// <INHERITDOC />
		public override void OnUpdate()
		{
            // While disabled, per-frame icon movement and Selected switching stop entirely.
            if (!_enabled)
                return;

            UpdateCursor();
		    UpdateHandItem();
		    UpdateSelectedInteractable();
		}

	    private void UpdateHandItem()
	    {
	        if (_HandItem.Visible)
	        {
	            if (Position != null)
	            {
	                Vector2 position = Position.Value;
	                _HandItem.X = (int)position.x + HAND_ITEM_OFFSET;
	                _HandItem.Y = (int)position.y + HAND_ITEM_OFFSET;
	            }
	        }
	    }

	    private void UpdateCursor()
	    {
	        if (_softwareMouseCursor != null)
	        {
	            if (Position != null)
	            {
	                Vector2 position = Position.Value;
	                _softwareMouseCursor.X = (int)position.x;
	                _softwareMouseCursor.Y = (int)position.y;
	            }
	        }
	    }

	    /// <summary>
	    /// Runs only when nothing is held and nothing is hovered. It moves only Default to Selected
	    /// and Selected back to Default, so styles such as Skip or Wait are not overwritten by GUI
	    /// picks.
	    /// </summary>
	    private void UpdateSelectedInteractable()
	    {
	        if (Context != null && Context.HandItem == null && Context.MouseOverItem == null)
	        {
	            if (Application.GuiSystem.PickedInteractable() || Application.BookView.PickedInteractable())
	            {
	                if (_activeCursor != MouseCursorType.Selected)
	                {
	                    if (_activeCursor == MouseCursorType.Default)
	                    {
                            SetCursorStyle(MouseCursorType.Selected);
	                    }
	                }
	            }
	            else
	            {
	                if (_activeCursor != MouseCursorType.Default)
	                {
	                    if (_activeCursor == MouseCursorType.Selected)
	                    {
	                        SetCursorStyle(MouseCursorType.Default);
	                    }
	                }
	            }
	        }
	    }

	    public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{
		    // Clears the held item whenever the new state is not Ingame.
		    if (newState != ApplicationState.Ingame && Context != null && Context.HandItem != null)
				 Context.HandItem = null;
			_requiredCursorStyle = GetApplicationStateMouseCursorType(newState);
			SetCursorStyle(_requiredCursorStyle);
		}
		
		private MouseCursorType GetApplicationStateMouseCursorType(ApplicationState state)
		{
		    // Ingame with a blocking sequence gives Skip, Loading gives Wait, and every other case
		    // gives Default.
		    if (state == ApplicationState.Ingame && Context != null && Context.SequencePlayer.IsBlocking)
				return MouseCursorType.Skip;
			if (state == ApplicationState.Loading)
				return MouseCursorType.Wait;
			return MouseCursorType.Default;
		}
		
		public override void OnConfigChanged (Config.ConfigData oldConfig, Config.ConfigData newConfig) {
			// Controller input disables the cursor; any other input type leaves it as it is.
			if (newConfig.Input == Config.InputType.MouseKeyboard) {
				Enable();
			} else if (newConfig.Input == Config.InputType.Controller) {
				Disable();
			}
		}

		public override void OnGameContextChanged (GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged (oldContext, newContext, oldControl, newControl);
			// Unsubscribes from the old context so its item and blocking events no longer change
			// this cursor.
			if (oldContext != null)
			{
                oldContext.MouseOverItemChanged -= OnMouseOverItemChanged;
                oldContext.HandItemChanged -= OnHandItemChanged;

				oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
			}
			if (newContext != null)
			{
                newContext.MouseOverItemChanged += OnMouseOverItemChanged;
                newContext.HandItemChanged += OnHandItemChanged;

                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
			}
		}

		private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
		{
			// Blocking shows Skip; unblocking recomputes the style from the hovered and held
			// items.
			if (e.Blocking)
			{
				SetCursorStyle(MouseCursorType.Skip);
			}
			else
			{
                UpdateCursorStyle();
			}
		}

        private void OnMouseOverItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            UpdateCursorStyle();
        }

        private void UpdateCursorStyle()
        {
            // Returns while a sequence blocks, so Skip stays until OnSequencePlayerBlockingChanged
            // reports the end of blocking.
            if (Application.GameContext.SequencePlayer.IsBlocking)
                return;

            _requiredCursorStyle = MouseCursorType.Default;
            // Priority is UsedBy when the hovered item can interact with the held one, then the
            // mode mapping when the hovered item has mouse-over text, then Default. For example,
            // hovering an Enter item that has text, with nothing held, gives Leave.
            if (Context.MouseOverItem != null && Context.HandItem != null && Context.MouseOverItem.Logic.CanInteractWith(Context.HandItem))
            {
                _requiredCursorStyle = MouseCursorType.UsedBy;
            }
            else if (Context.MouseOverItem != null && Context.MouseOverItem.GetCurrentMouseOverText(Context.HandItem) != null)
            {
                InteractionMode interactionMode = Context.MouseOverItem.InteractionMode;
                // The second condition only skips an assignment that would not change the value.
                if (_cursorStyles.ContainsKey(interactionMode) && _requiredCursorStyle != _cursorStyles[interactionMode])
                {
                    _requiredCursorStyle = _cursorStyles[interactionMode];
                }
            }
            SetCursorStyle(_requiredCursorStyle);
        }

	    private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
		{
            // Shows or hides the icon to match whether the context holds an item.
            if (Context.HandItem != null)
			{
				if (!_HandItem.Visible)
				{
					ShowHandItem();
				}
			}
			else
			{
				if(_HandItem.Visible)
				{
					HideHandItem();
				}
			}
		}

		protected void ShowHandItem()
		{
            if (Context == null || Context.HandItem == null)
				return;

		    // Looks up the icon through the item pool by the held item's Id; without a texture
		    // atlas the icon stays hidden.
		    _HandItem.TextureAtlas = Application.ResourceManager.GetInventoryIcon(PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(Context.HandItem.Id));
			if (_HandItem.TextureAtlas != null)
			{
				_HandItem.Show();	
			}
		}
		
		private void HideHandItem()
		{
			if (_HandItem.Visible)
			{
				_HandItem.Hide();
			}
		}

        /// <summary>
        /// Created on first access under GuiSystem.Screen: hidden, not pickable, and fading in and
        /// out over 0.5 seconds.
        /// </summary>
        private GuiSprite _HandItem
        {
            get
            {
                if (_handItem == null)
                {
                    _handItem = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("MouseCursor/HandItem", Application.GuiSystem.Screen);
                    _handItem.Visible = false;
                    _handItem.Pickable = false;
                    _handItem.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
                    _handItem.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
                }
                return _handItem;
            }
        }

	    private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
	    {
	        // The end of the show effect starts the wobble, and each finished wobble restarts it,
	        // so it loops while this handler is subscribed.
	        if (args.Value == "show")
	        {
                _HandItem.StartEffect("wobble");
	        }
	        else if (args.Value == "wobble")
	        {
	            _HandItem.StartEffect("wobble");
	        }
	    }

        internal void Unlock()
        {
            // Lock and Unlock only toggle Screen.lockCursor and touch no other state here.
            Screen.lockCursor = false;
        }

        internal void Lock()
        {
            Screen.lockCursor = true;
        }
	}
}

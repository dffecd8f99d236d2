using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// Application component responsible for handling mouse cursor related topics.
	/// Can draw a texture as mouse cursor (emulates hardware cursor)
	/// </summary>
	[RequireApplicationComponent(typeof(GuiSystem))]
	public class WiiUMouseCursor : MouseCursor
	{
		/// <summary>
		/// Hides the base fields of the same names. Base methods such as SetCursorStyle and
		/// IsEnabled keep reading the base copies, not these.
		/// </summary>
		private GuiSprite _softwareMouseCursor;
	    private MouseCursorType _activeCursor;


		private Dictionary<MouseCursorType, Texture> _cursorTextures = new Dictionary<MouseCursorType, Texture>();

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
		
		/// <summary>
		/// Needs the WiiUGameApplication type, so this class is built only for that application.
		/// </summary>
		public WiiUMouseCursor(WiiUGameApplication application) : base(application)
		{
		}

		/// <summary>
		/// Set up the hardware cursor
		/// </summary>
		public override void Init()
		{
			// Does not call InitSoftwareCursor, so no software cursor sprite exists on this
			// platform.
			foreach (KeyValuePair<MouseCursorType, string> pair in _cursorTextureNames)
			{
				_cursorTextures[pair.Key] = Application.ResourceManager.GetResource<Texture2D>("GUI/Cursor/" + pair.Value);
			}
			// Not forced: the base _activeCursor starts at Undefined, so Default is still applied.
			SetCursorStyle(MouseCursorType.Default);
            UpdateControllerHandItem();
            // Does not call base.Init, so the base setup is not repeated.
            SetInitialized();
		}

		/// <summary>
		/// Left empty so the cursor state set in Init never changes through Enable.
		/// </summary>
		public override void Enable()
		{
            
		}
		
		/// <summary>
		/// Disables the mouse cursor.
		/// </summary>
		public override void Disable()
		{
            
		}

        /// <INHERITDOC />
		public override void OnUpdate()
		{
            
		}

		/// <summary>
		/// Input-type changes are ignored, so the base Enable and Disable are never triggered from
		/// here.
		/// </summary>
		public override void OnConfigChanged (Config.ConfigData oldConfig, Config.ConfigData newConfig) {
			
		}
	}
}

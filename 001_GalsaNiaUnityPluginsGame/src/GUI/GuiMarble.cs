/*
 * Drives a marble sprite through four hover and selection states, showing for each state the
 * texture that the shared PickingStonesSettings lists under that state's name; the settings also
 * give the marble's size. Mouse enter, leave and click move the marble between states. An attached
 * board context, when set, decides whether the marble can be picked. The property classes copy
 * sprite fields to and from a property object, and the marble variant reapplies the shared
 * settings after a push.
 */
using GalsaNia.UnityPlugins.Game.Minigames.PickingStones;
using System.Linq;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class GuiMarble : GuiSprite
	{
		private State _state;
		public int Row;
		PickingStonesSettings _sharedSettings;

		public INimBoardContext BoardContext;

		public enum State
		{
		    Default = 0,
		    DefaultHover,
		    Selected,
            SelectedHover
		}

		public GuiMarble(string name) : base(name)
		{
		}
		
		// --------------------------------------------------------------------
		// State
		// --------------------------------------------------------------------
		public bool IsSelected() {
			// A hidden marble never counts as selected, whatever its state.
			return Visible && (_state == State.Selected || _state == State.SelectedHover);
		}

		public State CurrentState 
		{ 
			get 
			{ 
				return _state; 
			} 
			set 
			{ 
				_state = value;
				// The texture is refreshed at once, but only if shared settings are already
				// assigned.
				UpdateViewAfterStateChange();
			}
		}

		private void UpdateViewAfterStateChange()
		{
			if (SharedSettings != null)
			{
				UpdateStateVisualization();
			}
		}


		public PickingStonesSettings SharedSettings 
		{ 
			get 
			{ 
				return _sharedSettings; 
			} 
			set 
			{ 
				_sharedSettings = value; 
				UpdateSharedSettings();
			}
		}

		/// <summary>
		/// Applies the state texture and the configured marble width and height, and does nothing
		/// while SharedSettings is null.
		/// </summary>
		public void UpdateSharedSettings()
		{
			if (SharedSettings != null) 
			{
				UpdateStateVisualization();

				Width = SharedSettings.MarbleWidth;
				Height = SharedSettings.MarbleHeight;
			} 
		}

		private void UpdateStateVisualization()
		{
		    string stateName = _state.ToString();
		    // Matches a texture entry by the enum name, e.g. State.SelectedHover looks for
		    // "SelectedHover"; with no match the current texture stays.
		    var state = SharedSettings.StateTextures.Where(e => e.Name == stateName).FirstOrDefault();
		    if (state != null)
		    {
		        TextureAtlas = state.Texture;
		    }
		}

		public string ToolTip 
		{
			get
			{
				return "";
			}
			set
			{
			}
		}


		// --------------------------------------------------------------------
		// GUI Events
		// --------------------------------------------------------------------
		internal override void MouseEnter()
		{
			base.MouseEnter();

            if (CurrentState == State.Selected)
            {
                CurrentState = State.SelectedHover;
            } else if (CurrentState == State.Default)
            {
                CurrentState = State.DefaultHover;
            }

		}

		internal override void MouseLeave()
		{
			base.MouseLeave();

		    if (CurrentState == State.SelectedHover)
		    {
		        CurrentState = State.Selected;
            } else if (CurrentState == State.DefaultHover)
            {
                CurrentState = State.Default;
            }
		}

		internal override bool Click()
		{
			base.Click();

		    // A click toggles selection only from a hover state and keeps the hover flag:
		    // SelectedHover becomes DefaultHover and back. The click is reported as handled in
		    // every case.
		    if (CurrentState == State.SelectedHover)
		    {
		        CurrentState = State.DefaultHover;
		    } else if (CurrentState == State.DefaultHover)
		    {
                CurrentState = State.SelectedHover;
            }
			
			return true;
		}

		public override bool Pickable 
		{ 
			get 
			{
				// With a board context, the context decides picking and the setter below does
				// nothing.
				if (BoardContext != null) 
				{
					return BoardContext.IsPickable(this);
	    	    } 
				else 
				{
					return base.Pickable;
				}
			}
			set 
			{
				if (BoardContext == null) 
				{
					base.Pickable = value;
				}
        	}
    	}
	}
}


namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
	class GuiSpriteProperties : DrawableProperties
	{
		public GuiSprite Sprite { get { return Target as GuiSprite; } }

		public Rect SourceRegion = new Rect(0, 0, 1, 1);
		public Texture Texture;
		public float Saturation = 1f;

		protected override void OnPush()
		{
			base.OnPush();
	        Sprite.SourceRegion = SourceRegion;
	        Sprite.TextureAtlas = Texture;
			Sprite.Saturation = Saturation;
		}

		protected override void OnPull()
		{
			base.OnPull();
	        SourceRegion = Sprite.SourceRegion;
            Texture = Sprite.TextureAtlas;
	        Saturation = Sprite.Saturation;
		}
	}


	class GuiMarbleProperties : GuiSpriteProperties
	{
		public GuiMarble Marble { get { return Target as GuiMarble; } }

		protected override void OnPush()
		{
			base.OnPush();
			// Runs after the base push so that the state texture and marble size overwrite the
			// Texture the base has just assigned.
			Marble.UpdateSharedSettings();
		}

		protected override void OnPull()
		{
			base.OnPull();
		}
	}
}

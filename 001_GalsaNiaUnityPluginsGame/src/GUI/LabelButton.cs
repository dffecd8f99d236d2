/*
 * Turns a Label into a four-state button: Default, Hover, Selected and Disabled. Mouse enter and
 * leave switch only between Default and Hover, while Select, Unselect, Enable and Disable drive
 * the other states. Each state change can recolour the text from the Colors array, which is
 * indexed by the numeric value of State. Whether the button is pickable or clickable follows from
 * the current state.
 */
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class LabelButton : Label, Interaction.IInteractable
    {
        private State _state;
        private string _toolTip = null;

        /// <summary>
        /// One entry per State value. A clear entry equals default(Color), which ChangeState treats
        /// as "keep the current colour".
        /// </summary>
        private Color[] _colors = new Color[4] {Color.clear, Color.clear, Color.clear, Color.clear};

        public LabelButton(string name) : base(name)
        {
        }

        #region Module setter
        /// <summary>
        /// Assigning a new array reapplies the current state, so a colour set for that state shows
        /// at once.
        /// </summary>
        public Color[] Colors
        {
            get
            {
                return _colors;
            }
            set
            {
                if (_colors != value)
                {
                    _colors = value;
                    ChangeState(_state);
                    UpdateProperties();
                }
            }
        }      
        #endregion
        
        internal State CurrentState { get { return _state; } }


        public string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                    UpdateProperties();
                }
            }
        }
        
        /// <summary>
        /// Hover is only entered from Default, so a selected or disabled button keeps its look
        /// under the mouse.
        /// </summary>
        internal override void MouseEnter()
        {
            base.MouseEnter();
            if (_state == State.Default)
            {
                ChangeState(State.Hover);
            }
        }

        internal override void MouseLeave()
        {
            base.MouseLeave();
            if (_state == State.Hover)
            {
                ChangeState(State.Default);
            }
        }

        /// <summary>
        /// Select works from any state, including Disabled. Enable, by contrast, returns to Default
        /// even from Selected.
        /// </summary>
        public virtual void Select()
        {
            ChangeState(State.Selected);
        }

        public virtual void Unselect()
        {
            if (_state == State.Selected)
            {
                ChangeState(State.Default);
            }
        }
        public virtual void Enable()
        {
            ChangeState(State.Default);
        }

        public virtual void Disable()
        {
            ChangeState(State.Disabled);
        }

        /// <summary>
        /// The state is always stored. The colour changes only if the array has an entry at that
        /// index and the entry is not clear; for example, Disabled (3) with a two-entry array
        /// leaves the colours unchanged. Both the main and the highlight colour are set, so the
        /// text shows no gradient.
        /// </summary>
        protected virtual void ChangeState(State newState)
        {
            _state = newState;
            int index = (int)(newState);
            if (index < _colors.Length)
            {
                if (_colors[index] != default(Color))
                {
                    Color = _colors[index];
                    HighColor = Color;
                }
            }
        }

        /// <summary>
        /// Only a button in Default can be picked, while any state except Disabled can be clicked.
        /// </summary>
        public bool IsPickable()
        {
            return _state == State.Default;
        }

        public bool IsClickable()
        {
            return _state != State.Disabled;
        }

        public enum State
        {
            Default = 0,
            Hover,
            Selected,
            Disabled
        }
	}
}

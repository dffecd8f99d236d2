namespace GalsaNia.UnityPlugins.Game.GUI
{
    using GalsaNia.UnityPlugins.Game.GUI.Interaction;
    using GalsaNia.UnityPlugins.Game.Image;

    using UnityEngine;

    /// <summary>
    /// A button element, which has various states.
    /// </summary>
    public class Button : GuiSpriteScalable, IInteractable, IPickable, ISelectable, ILocalizable
    {
        /// <summary>
        /// The button state, which represents a browsing point in
        /// the atlas entry.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// The default button state.
            /// </summary>
            Default,

            /// <summary>
            /// The mouse is hovering over the button.
            /// </summary>
            Hover,

            /// <summary>
            /// The button has been selected.
            /// </summary>
            Selected,

            /// <summary>
            /// The button is not available.
            /// </summary>
            Disabled
        }

        /// <summary>
        /// The default button size.
        /// </summary>
        private Vector2 _defaultSize = Vector2.zero;

        /// <summary>
        /// The current button state.
        /// </summary>
        private State _state;

        /// <summary>
        /// Flag if special mode.
        /// </summary>
        private bool _isSpecialMode;

        /// <summary>
        /// The dynamic tool tip which can be set by logic.
        /// </summary>
        private string _toolTip;

        /// <summary>
        /// The tool tip localization key. Whenever the key changes,
        /// the value of _toolTip will be re-assigned to the
        /// corresponding text by calling the Localize() function.
        /// </summary>
        private string _toolTipLocaKey;

        /// <summary>
        /// A list of atlas entry names for each button state.
        /// </summary>
        private string[] _stateNames;

        /// <summary>
        /// The image atlas from which the state names will be drawn.
        /// </summary>
        private ImageAtlas _imageAtlas;

        /// <summary>
        /// Starts in State.Default with no atlas, so no source region is applied until ImageAtlas
        /// is set.
        /// </summary>
        public Button(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Sets the special mode, in which mouse enter and
        /// mouse leave also apply for silencing the button.
        /// </summary>
        public void SetSpecialMode()
        {
            // Once set, this mode is never cleared. It makes every state pickable and forwards
            // mouse enter and leave from Selected and Disabled too.
            _isSpecialMode = true;
        }

        /// <summary>
        /// Gets a value indicating whether the button is in
        /// selected state.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _state == State.Selected;
            }
        }

        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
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
        /// Gets or sets the tool tip localization key.
        /// </summary>
        /// <value>The tool tip localization key.</value>
        public string ToolTipLocaKey
        {
            get
            {
                return _toolTipLocaKey;
            }

            set
            {
                if (_toolTipLocaKey != value)
                {
                    // Stored before Localize runs, because Localize reads the field and writes
                    // ToolTip, which calls UpdateProperties only if the text changed.
                    _toolTipLocaKey = value;

                    // Set loalized text
                    Localize();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the state entry names of the form
        /// [default, hover, selected].
        /// </summary>
        public string[] StateNames
        {
            get
            {
                return _stateNames;
            }

            set
            {
                if (_stateNames != value)
                {
                    // Reapplying the current state makes the new names take effect right away, for
                    // example after a Select.
                    _stateNames = value;
                    UpdateStateAndSourceRegion(_state);
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// Gets or sets the image atlas containing all currently
        /// states.
        /// </summary>
        public ImageAtlas ImageAtlas
        {
            get
            {
                return _imageAtlas;
            }

            set
            {
                if (_imageAtlas != value)
                {
                    _imageAtlas = value;

                    // Dereferences the atlas, so assigning null here throws.
                    TextureAtlas = _imageAtlas.Atlas;

                    // Always return to defult state
                    UpdateStateAndSourceRegion(State.Default);
                    UpdateProperties();
                }
            }
        }

        internal override void MouseEnter()
        {
            // Default and Hover switch the sprite. Selected and Disabled keep their look and
            // forward the event only in special mode.
            switch (_state)
            {
                case State.Default:
                case State.Hover:
                    base.MouseEnter();
                    UpdateStateAndSourceRegion(State.Hover);
                    break;
                default:
                    {
                        if (_isSpecialMode)
                        {
                            base.MouseEnter();
                        }
                    }

                    break;
            }
        }

        internal override void MouseLeave()
        {
            // Leaving from Hover returns to Default. Selected and Disabled stay as they are.
            switch (_state)
            {
                case State.Default:
                case State.Hover:
                    base.MouseLeave();
                    UpdateStateAndSourceRegion(State.Default);
                    break;
                default:
                    {
                        if (_isSpecialMode)
                        {
                            base.MouseLeave();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Select this button instance and update the sprite
        /// to a selected state.
        /// </summary>
        public virtual void Select()
        {
            // Disabled is left out, so a disabled button cannot be selected. Nothing shown here
            // leaves the Disabled state.
            switch (_state)
            {
                case State.Default:
                case State.Hover:
                case State.Selected:
                    UpdateStateAndSourceRegion(State.Selected);
                    break;
            }
        }

        /// <summary>
        /// Unselect this button and return its state to default.
        /// Changes the sprites state to default.
        /// </summary>
        public virtual void Unselect()
        {
            // Unselect also resets Hover to Default, even when the button was not selected.
            switch (_state)
            {
                case State.Default:
                case State.Hover:
                case State.Selected:
                    UpdateStateAndSourceRegion(State.Default);
                    break;
            }
        }

        /// <summary>
        /// Disables this button by setting its state to disabled.
        /// </summary>
        public virtual void Disable()
        {
            switch (_state)
            {
                case State.Default:
                case State.Hover:
                case State.Selected:
                case State.Disabled:
                    UpdateStateAndSourceRegion(State.Disabled);
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the default size of the button.
        /// </summary>
        /// <value>The default size of the button.</value>
        public Vector2 DefaultSize
        {
            get
            {
                return _defaultSize;
            }

            set
            {
                _defaultSize = value;
            }
        }

        /// <summary>
        /// Updates the state and source region.
        /// </summary>
        /// <param name="newState">New state.</param>
        private void UpdateStateAndSourceRegion(State newState)
        {
            // Without an atlas the state itself is not stored either, so state changes made before
            // the atlas is set are lost.
            if (_imageAtlas != null)
            {
                // Update state
                _state = newState;

                // The enum value doubles as a position in StateNames, so the order is Default,
                // Hover, Selected, Disabled. With no matching name, the enum value is used
                // directly as the atlas index.
                int stateIndex = (int)_state;

                if (_stateNames != null && stateIndex < _stateNames.Length)
                {
                    // GetIndex may return a negative value for an unknown name, and the range
                    // check below then skips the update.
                    stateIndex = _imageAtlas.GetIndex(_stateNames[stateIndex]);
                }

                if (stateIndex >= 0 && stateIndex < _imageAtlas.Count)
                {
                    // Update SourceRegion
                    Rect sourceRegion = _imageAtlas.GetSourceRect(stateIndex);

                    // Update source region.
                    SourceRegion = sourceRegion;

                    // Scales the size relative to the Default entry. For example, a default size
                    // of 100x40, a default region 50 wide and a hover region 60 wide give a width
                    // of 120.
                    if (!_defaultSize.Equals(Vector2.zero))
                    {
                        Rect defaultRegion = GetDefaultSourceRect();
                        // An empty Rect means no default entry, which avoids dividing by a zero
                        // width.
                        if (!defaultRegion.Equals(new Rect()))
                        {
                            Width = Mathf.RoundToInt(_defaultSize.x * (sourceRegion.width / defaultRegion.width));
                            Height = Mathf.RoundToInt(_defaultSize.y * (sourceRegion.height / defaultRegion.height));
                        }
                    }
                }
            }
        }

        private Rect GetDefaultSourceRect()
        {
            Rect result = new Rect();

            // Index 0 is State.Default, the reference frame for DefaultSize scaling.
            int stateIndex = 0;

            // Once name is defined, use name key to get atlas
            // source region.
            if (_stateNames != null && stateIndex < _stateNames.Length)
            {
                stateIndex = _imageAtlas.GetIndex(_stateNames[stateIndex]);
            }

            // Make sure the atlas entry is valid.
            if (stateIndex >= 0 && stateIndex < _imageAtlas.Count)
            {
                result = _imageAtlas.GetSourceRect(stateIndex);
            }

            return result;
        }

        /// <summary>
        /// Determines if this gui element is pickable, which is needed
        /// by the input manager if it has been selected as the new
        /// focus object.
        /// </summary>
        /// <returns><c>true</c>, if pickable, <c>false</c> otherwise.</returns>
        public bool IsPickable()
        {
            // Only Default is pickable otherwise, so a hovered, selected or disabled button is not
            // picked.
            if (_isSpecialMode) return true;
            return _state == State.Default;
        }

        /// <summary>
        /// Determines if the object is clickable and will therefore
        /// pass all mouse up events.
        /// </summary>
        /// <returns><c>true</c>, if clickable was ised, <c>false</c> otherwise.</returns>
        public bool IsClickable()
        {
            return _state != State.Disabled;
        }

        /// <summary>
        /// The function that reassigns localized text to GUI.
        /// </summary>
        public void Localize()
        {
            if (!string.IsNullOrEmpty(_toolTipLocaKey))
            {
                // Goes through the ToolTip setter, so UpdateProperties runs when the text differs.
                // Owner must be set before a key is assigned.
                ToolTip = Owner.Localize(_toolTipLocaKey);
            }
        }
    }
}

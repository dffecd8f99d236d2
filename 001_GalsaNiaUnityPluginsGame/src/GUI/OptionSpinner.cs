/*
 * Cycles a label through a list of typed options, with optional previous and next buttons. The
 * inner LabelButton is created and parented in the constructor. Each option either supplies a
 * localisation key or plain text, and _option holds the selected index, with -1 meaning none. The
 * spinner passes its z depth, colours, font and destruction down to the label and buttons. It
 * behaves as a single clickable, hoverable control only while it has neither button.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class OptionSpinner<T> : Drawable, IInteractable, ILocalizable
    {
        private Button _prev;
        private Button _next;
        private LabelButton _label;

        private int _option = -1;
        private readonly List<Option> _options = new List<Option>();
        
        private string _toolTip;
 
        /// <summary>
        /// The spinner's height is taken from the label once, here, and is not updated when the
        /// label changes later.
        /// </summary>
        public OptionSpinner(string name) : base(name)
        {
            _label = new LabelButton(name+"/Label");
            _label.Parent = this;
            _label.Pickable = false;
            Utilities.Align.CenterCenter(_label);
            
            Height = _label.Height;
        }

        public void AddOption(Option option)
        {
            _options.Add(option);
        }
        
        /// <summary>
        /// A value that is not in the list gives an index of -1, which SelectOption(int) ignores.
        /// </summary>
        public void SelectOption(T value)
        {
            SelectOption(_options.FindIndex(option => option.Value.Equals(value)));
        }
        /// <summary>
        /// An index outside the list is ignored. An option with a LocaKey shows localised text;
        /// otherwise the key is cleared before the plain text is set, so a later Localize does not
        /// overwrite that text.
        /// </summary>
        public void SelectOption(int index)
        {
            if (index > -1 && index < _options.Count)
            {
                if (_options[index].LocaKey != null)
                {
                    _label.LocaKey = _options[index].LocaKey;
                }
                else
                {
                    _label.LocaKey = null;
                    _label.Text = _options[index].Text;
                }
                _option = index;
            }
        }

        /// <summary>
        /// Wraps around: with three options, index 2 goes to 0, and index -1 (nothing selected)
        /// also goes to 0. With no options, the modulo by zero throws.
        /// </summary>
        public void SelectNextOption()
        {
            SelectOption((_option+1)%_options.Count);
        }

        /// <summary>
        /// From index 0 or from -1, this goes to the last option; for example, with three options
        /// it goes to 2. With no options it asks for index -1, which is ignored.
        /// </summary>
        public void SelectPrevOption()
        {
            SelectOption(((_option>0?_option : _options.Count) - 1));
        }


        /// <summary>
        /// The old button is detached by clearing its Parent. The new button is not parented here;
        /// it only gets a depth one below the spinner's.
        /// </summary>
        public void SetPrevButton(Button button)
        {
            if (_prev != null)
            {
               _prev.Parent = null; 
            }
            _prev = button;
            if (_prev != null)
            {
                _prev.ZDepth = ZDepth - 1;
            }
        }

        public void SetNextButton(Button button)
        {
            if (_next != null)
            {
                _next.Parent = null;
            }
            _next = button;
            if (_next != null)
            {
                _next.ZDepth = ZDepth - 1;
            }
        }

        public Button Next
        {
            get { return _next; }
        }


        public Button Previous
        {
            get { return _prev; }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }

        public bool IsPickable()
        {
            return true;
        }

        /// <summary>
        /// The spinner itself is only clickable when it has no arrow buttons, which presumably
        /// handle clicks instead.
        /// </summary>
        public bool IsClickable()
        {
            return _prev == null && _next == null;
        }

        public override Color Color
        {
            get { return _label.Color; }
            set
            {
                if (_label.Color != value)
                {
                    _label.Color = value;
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// The label shares the spinner's depth and both buttons sit at depth minus one. This
        /// matches SetPrevButton and SetNextButton.
        /// </summary>
        public override int ZDepth
        {
            set
            {
                if (ZDepth != value)
                {
                    base.ZDepth = value;
                    _label.ZDepth = value;
                    if (_prev != null)
                    {
                        _prev.ZDepth = value - 1;
                    }
                    if (_next != null)
                    {
                        _next.ZDepth = value - 1;
                    }
                    UpdateProperties();
                }
            }
        }


        /// <summary>
        /// Hover is forwarded to the label only when there are no buttons, so only a button-less
        /// spinner switches the label into its Hover colour.
        /// </summary>
        internal override void MouseEnter()

        {
            base.MouseEnter();
            if (_prev == null && _next == null)
            {
                _label.MouseEnter();
            }
        }

        internal override void MouseLeave()
        {
            base.MouseLeave();
            if (_prev == null && _next == null)
            {
                _label.MouseLeave();
            }
        }

        public Label Label
        {
            get { return _label; }
        }

        /// <summary>
        /// The label and any buttons are destroyed before the base cleanup runs.
        /// </summary>
        protected override void DestroyResouces(ResourceManager resources)
        {
            _label.Destroy(resources);
            if (_prev != null)
            {
                _prev.Destroy(resources);
            }
            if (_next != null)
            {
                _next.Destroy(resources);
            }
            base.DestroyResouces(resources);
        }

        public int FontSize
        {
            get { return _label.FontSize; }
            set
            {
                if (_label.FontSize != value)
                {
                    _label.FontSize = value;
                    UpdateProperties();
                }
            }
        }

        public Color[] Colors
        {
            get
            {
                return _label.Colors;
            }
            set
            {
                if (_label.Colors != value)
                {
                    _label.Colors = value;
                    UpdateProperties();
                }
            }
        }

        public string FontName
        {
            get { return _label.FontName; }
            set
            {
                if (_label.FontName != value)
                {
                    _label.FontName = value;
                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// Returns default(T) when nothing valid is selected.
        /// </summary>
        public T GetOptionValue()
        {
            if (_option > -1 && _option < _options.Count)
            {
                return _options[_option].Value;
            }
            return default(T);
        }

        public void Localize()
        {
            _label.Localize();
        }

        /// <summary>
        /// Without buttons, the width is the label's width plus half of the remaining space, using
        /// integer division; for example, a base width of 100 and a label width of 60 gives 80.
        /// With buttons, the base width is used.
        /// </summary>
        public override int Width
        {
            get
            {
                if (_next == null && _prev == null)
                {
                    return _label.Width + (base.Width - _label.Width) / 2;
                }
                return base.Width;
            }
        }

        /// <summary>
        /// LocaKey takes precedence over Text when SelectOption shows the option. Value is compared
        /// with Equals in SelectOption(T).
        /// </summary>
        public class Option
        {
            public string LocaKey { get; private set; }

            public string Text { get; private set; }

            public T Value { get; private set; }

            public Option(string locakey, string name, T value)
            {
                LocaKey = locakey;
                Text = name;
                Value = value;
            }
        }
    }
}

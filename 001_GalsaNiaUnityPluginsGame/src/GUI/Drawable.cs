/*
 * Adds visibility, picking, clicking and draw ordering to a positioned container. Pick yields this
 * element when it has the requested type, is visible and pickable, and lies under the point, then
 * keeps searching its children. MouseEnter, MouseLeave and Click raise OnPicked and OnClicked.
 * When a "hide" effect group finishes, Visible is turned off; Show turns it back on. CompareTo
 * orders elements by depth, then by screen position, then by name.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using System;
using System.Collections.Generic;
using UnityEngine;

using NGui = GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Util;


namespace GalsaNia.UnityPlugins.Game.GUI
{
    public abstract class Drawable : Container, IComparable<Drawable>
    {
        private bool _visible = true;
        private bool _pickable = true;
        private bool _clickable = true;
        private bool _substantial = true;
        private int _zDepth;

        public EventUtil<EventHandler<ItemEventArgs<bool>>> OnPicked = new EventUtil<EventHandler<ItemEventArgs<bool>>>();
        public EventUtil<EventHandler> OnClicked = new EventUtil<EventHandler>();

        public Drawable(string name): base(name)
        {
        }

        /// <summary>
        /// Stored in Color, so setting it goes through the subclass's Color setter.
        /// </summary>
        public virtual float Alpha
        {
            get
            {
                return Color.a;
            }

            set
            {
                Color = ColorUtil.ChangeAlpha(Color, value);
            }
        }


        public abstract Color Color { set; get; }


        public virtual bool Visible
        {
            set
            {
                _visible = value;
                UpdateProperties();
            }

            get
            {
                return _visible;
            }
        }

        public virtual bool Pickable
        {
            set
            {
                _pickable = value;
                UpdateProperties();
            }

            get
            {
                return _pickable;
            }
        }


        /// <summary>
        /// Unlike Visible and Pickable, changing this does not pull the bound properties.
        /// </summary>
        public virtual bool Clickable
        {
            set
            {
                _clickable = value;
            }

            get
            {
                return _clickable;
            }
        }

        /// <summary>
        /// Reads as false while a hide group is running, whatever value was set.
        /// </summary>
        public virtual bool Substantial
        {
            set
            {
                _substantial = value;
            }

            get
            {
                if (IsHiding())
                {
                    return false;
                }
                return _substantial;
            }
        }



        public virtual int ZDepth
        {
            get { return _zDepth; }
            set
            {
                _zDepth = value;
                UpdateProperties();
            }
        }

        /// <summary>
        /// Lower ZDepth sorts first. On a tie, larger centre x sorts first, then smaller centre y,
        /// then name. Position differences pass through Mathf.RoundToInt, so centres less than half
        /// a unit apart count as equal on that axis.
        /// </summary>
        public int CompareTo(Drawable other)
        {
            if (ZDepth != other.ZDepth) 
            {
                return ZDepth - other.ZDepth;
            }
            else if (ScreenRect.center.x != other.ScreenRect.center.x)
            {
                return Mathf.RoundToInt(other.ScreenRect.center.x - ScreenRect.center.x);
            }
            else if (ScreenRect.center.y != other.ScreenRect.center.y)
            {
                return Mathf.RoundToInt(ScreenRect.center.y - other.ScreenRect.center.y);
            }
            else
            {
                return Name.CompareTo(other.Name);
            }
        }

        /// <summary>
        /// This element is yielded before its children, so callers see outer elements first.
        /// </summary>
        public override IEnumerable<T> Pick<T>(Vector2 screenPosition) 
        {
            if (this is T && Visible && Pickable && Contains(screenPosition))
            {
                yield return this as T;
            }

            // an element can be pickable, but should it remain visible while its children are not?
            // e.g need the children of a page to shine through while the main page is picked
            // for now we will try picking the children regardless of whether this element was already yield
            foreach (T result in base.Pick<T>(screenPosition))
            {
                yield return result;
            }
        }

        internal virtual void MouseEnter()
        {
            OnPicked.Invoke(this, new ItemEventArgs<bool>(true));
        }

        internal virtual void MouseLeave()
        {
            OnPicked.Invoke(this, new ItemEventArgs<bool>(false));
        }

        /// <summary>
        /// OnClicked fires even when Clickable is false; the return value only reports Clickable.
        /// </summary>
        internal virtual bool Click()
        {
            OnClicked.Invoke(this, EventArgs.Empty);
            return _clickable;
        }

        public override void Show(bool children = false)
        {
            base.Show(children);
            // Visible is set after the show effects have been started.
            Visible = true;
        }

        protected override void EffectDone(string effect)
        {
            // Visible becomes false before base raises OnEffectDone, so handlers already see the
            // hidden state.
            if (effect == "hide")
            {
                Visible = false;
            }
            base.EffectDone(effect);
        }
 

    }



}

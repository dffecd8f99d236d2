/*
 * Builds a tree of GUI elements. Each node keeps an ordered child list and a parent link, and
 * passes Update, Draw, picking and blocking queries down to its children in list order. The Parent
 * setter and AddChild/RemoveChild call each other so that both sides of a link change together.
 * Their guards stop that mutual call after one nested round. Subclasses supply ScreenRect and may
 * free their own resources when Destroy tears down a subtree.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using NGui = GalsaNia.UnityPlugins.Game.GUI;


namespace GalsaNia.UnityPlugins.Game.GUI
{
    public abstract class AbstractGuiElement
    {
        /// <summary>
        /// Read directly only when set. When it is null, Owner falls back to the parent chain.
        /// </summary>
        protected IGuiSystem _owner;
        protected string _name;
        private List<AbstractGuiElement> _children = new List<AbstractGuiElement>();
        private bool _autoUpdateProperties = true;
        /// <summary>
        /// Optional. When it is set, the property setters in subclasses call UpdateProperties,
        /// which pulls the new values into it.
        /// </summary>
        public IGuiProperties Properties;

        public AbstractGuiElement(string name, IGuiSystem owner)
        {
            _name = name;
            _owner = owner;
        }

        public AbstractGuiElement(string name)
        {
            _name = name;
            _owner = null;
        }

        public IGuiSystem Owner
        {
            get
            {
                // Walks up the parents until it finds a node with its own owner. A root without
                // one yields null.
                if (_owner != null)
                {
                    return _owner;
                }
                if (_parent != null)
                {
                    return _parent.Owner;
                }
                return null;
            }
            set
            {
                _owner = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// While false, UpdateProperties does nothing, so several properties can be changed without
        /// a pull after each one.
        /// </summary>
        internal bool UpdatePropertiesOnChange
        {
            get
            {
                return _autoUpdateProperties;
            }
            set
            {
                _autoUpdateProperties = value;
            }
        }

        protected void UpdateProperties()
        {
            if (Properties != null && _autoUpdateProperties)
            {
                Properties.Pull();
            }
        }


        public IEnumerable<AbstractGuiElement> Children 
        {
            get
            {
                return _children;
            }
        }

        private AbstractGuiElement _parent;
        public virtual AbstractGuiElement Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // value.AddChild calls back into this setter. In that nested call the old parent
                // no longer lists this element and AddChild finds it already present, so the
                // recursion ends after one level.
                if (_parent != value)
                {
                    if (_parent != null)
                    {
                        _parent.RemoveChild(this);
                    }

                    if (value != null)
                    {
                        value.AddChild(this);
                    }

                    _parent = value;
                }
            }
        }


        public virtual void AddChild(AbstractGuiElement child)
        {
            // The Contains check keeps a child from being listed twice and ends the round trip
            // through the Parent setter.
            if (!_children.Contains(child))
            {
                _children.Add(child);
                child.Parent = this;
            }
        }

        public virtual void RemoveChild(AbstractGuiElement child)
        {
            if (_children.Contains(child))
            {
                _children.Remove(child);
                child.Parent = null;
            }
        }


        /// <summary>
        /// Yields matches depth first in child order. This base version never yields the element
        /// itself; only the Drawable override does.
        /// </summary>
        public virtual IEnumerable<T> Pick<T>(Vector2 screenPosition) where T : Drawable
        {
            foreach (AbstractGuiElement child in _children)
            {
                foreach (T result in child.Pick<T>(screenPosition))
                {
                    yield return result;
                }
            }
        }

        public Vector2 ScreenPos
        {
            get
            {
                var rect = ScreenRect;
                // Centre of ScreenRect. For example, a rect at (10, 20) sized 100 by 40 gives (60,
                // 40).
                return new Vector2(
                    rect.x + 0.5f * rect.width,
                    rect.y + 0.5f * rect.height);
            }
        }

        public virtual bool Contains(Vector2 screenPos)
        {
            return ScreenRect.Contains(screenPos);
        }

        public virtual void Init()
        {
            return;
        }

        public abstract Rect ScreenRect
        {
            get;
        }

        /// <summary>
        /// Stops at the first descendant that reports blocking.
        /// </summary>
        public virtual bool IsBlocking()
        {
            foreach (var child in _children)
            {
                if (child.IsBlocking())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void Destroy(ResourceManager resources)
        {
            Parent = null;
            // ToList takes a snapshot because each child's Destroy clears its Parent, which
            // removes it from _children during the loop.
            foreach (var child in _children.ToList())
            {
                child.Destroy(resources);
            }

            // Own resources are freed only after the whole subtree has been destroyed.
            DestroyResouces(resources);
        }

        protected virtual void DestroyResouces(ResourceManager resources) 
        {
            // empty
        }

        public virtual void Update(float dt)
        {
            foreach (var child in _children)
            {
                child.Update(dt);
            }
        }

        public virtual void Draw(IGuiRenderTarget target)
        {
            foreach (var child in _children)
            {
                child.Draw(target);
            }
        }
    }
}

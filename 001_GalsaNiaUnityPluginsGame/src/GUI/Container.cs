/*
 * Places a rectangular element relative to its parent's screen rectangle and runs named groups of
 * effects on it. An origin alignment chooses which point of the element X and Y refer to. An
 * anchor alignment chooses which point of the parent they are offset from. Effects are registered
 * under string groups: StartEffect starts a group, and Update ticks each active group until none
 * of its effects is still active. EffectDone then retires the group and raises OnEffectDone. Show
 * and Hide drive the "show" and "hide" groups, and each cancels the other first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class Container : AbstractGuiElement
    {
        public enum HorizontalAlignment { Left, Center, Right };
        public enum VerticalAlignment { Top, Center, Bottom };

        private int _x;
        private int _y;
        private int _width;
        private int _height;
        private VerticalAlignment _vOrigin;
        private HorizontalAlignment _hOrigin;
        private VerticalAlignment _vAnchor;
        private HorizontalAlignment _hAnchor;

        /// <summary>
        /// Groups found finished during one UpdateEffect pass.
        /// </summary>
        private List<string> _doneEffects = new List<string>();
        /// <summary>
        /// Scratch list, refilled for each group inside UpdateEffect and cleared after that group.
        /// </summary>
        private List<AbstractEffect> _activeEffects = new List<AbstractEffect>();
        /// <summary>
        /// Groups started and not yet cancelled or finished. Their order of addition is their
        /// update order.
        /// </summary>
        private List<string> _activeEffectGroups = new List<string>();
        /// <summary>
        /// Maps a group name to its effects. A group can be registered here without being active.
        /// </summary>
        private Dictionary<string, List<AbstractEffect>> _effects = new Dictionary<string, List<AbstractEffect>>();
        public EventUtil<EventHandler<ItemEventArgs<string>>> OnEffectDone = new EventUtil<EventHandler<ItemEventArgs<string>>>();


        public Container(string name): base(name)
        {
        }

        public virtual int X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
                UpdateProperties();
            }

        }

        public virtual int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
                UpdateProperties();
            }
        }

        public virtual int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                UpdateProperties();
            }
        }

        public virtual int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                UpdateProperties();
            }
        }

        public VerticalAlignment VOrigin
        {
            get
            {
                return _vOrigin;
            }
            set
            {
                _vOrigin = value;
                UpdateProperties();
            }
        }

        public HorizontalAlignment HOrigin
        {
            get
            {
                return _hOrigin;
            }
            set
            {
                _hOrigin = value;
                UpdateProperties();
            }
        }


        public VerticalAlignment VAnchor
        {
            get
            {
                return _vAnchor;
            }
            set
            {
                _vAnchor = value;
                UpdateProperties();
            }
        }

        public HorizontalAlignment HAnchor
        {
            get
            {
                return _hAnchor;
            }
            set
            {
                _hAnchor = value;
                UpdateProperties();
            }
        }

        /// <summary>
        /// Reads Parent.ScreenRect directly, so a parent is required. ScreenRect, by contrast,
        /// substitutes an empty rect at the origin when there is no parent.
        /// </summary>
        public Vector2 ScreenTopLeft
        {
            get { return CalcScreenTopLeft(Parent.ScreenRect); }
        }

        public Vector2 ScreenBottomRight
        {
            get { return CalcScreenBottomRight(Parent.ScreenRect); }
        }

        /// <summary>
        /// The origin step turns X and Y into the element's own top-left corner, then the anchor
        /// step adds the chosen point of the parent. For example, X = 10, Width = 100 and HOrigin
        /// Center give -40; HAnchor Right with a parent at x 0 and width 800 then gives 760.
        /// </summary>
        private Vector2 CalcScreenTopLeft(Rect parentRect)
        {
            var topLeft = new Vector2();

            switch (_hOrigin)
            {
                case HorizontalAlignment.Left: topLeft.x = X; break;
                case HorizontalAlignment.Center: topLeft.x = X - 0.5f * _width; break;
                case HorizontalAlignment.Right: topLeft.x = X - _width; break;
            }

            switch (_vOrigin)
            {
                case VerticalAlignment.Top: topLeft.y = (Y); break;
                case VerticalAlignment.Center: topLeft.y = (Y) - 0.5f * _height; break;
                case VerticalAlignment.Bottom: topLeft.y = (Y) - _height; break;
            }

            switch (_hAnchor)
            {
                case HorizontalAlignment.Left: topLeft.x = topLeft.x + parentRect.x; break;
                case HorizontalAlignment.Center: topLeft.x = topLeft.x + parentRect.x + 0.5f * parentRect.width; break;
                case HorizontalAlignment.Right: topLeft.x = topLeft.x + (parentRect.x + parentRect.width); break;
            }

            switch (_vAnchor)
            {
                case VerticalAlignment.Top: topLeft.y = topLeft.y + (parentRect.y + 0.0f); break;
                case VerticalAlignment.Center: topLeft.y = topLeft.y + (parentRect.y + 0.5f * parentRect.height); break;
                case VerticalAlignment.Bottom: topLeft.y = topLeft.y + (parentRect.y + parentRect.height); break;
            }

            return topLeft;
        }

        /// <summary>
        /// Mirrors CalcScreenTopLeft for the opposite corner. With the same example, x is 10 + 50 +
        /// 800 = 860, so the rect is 100 wide.
        /// </summary>
        private Vector2 CalcScreenBottomRight(Rect parentRect)
        {
            var bottomRight = new Vector2();

            switch (_hOrigin)
            {
                case HorizontalAlignment.Left: bottomRight.x = X + _width; break;
                case HorizontalAlignment.Center: bottomRight.x = X + 0.5f * _width; break;
                case HorizontalAlignment.Right: bottomRight.x = X; break;
            }

            switch (_vOrigin)
            {
                case VerticalAlignment.Top: bottomRight.y = Y + _height; break;
                case VerticalAlignment.Center: bottomRight.y = Y + 0.5f * _height; break;
                case VerticalAlignment.Bottom: bottomRight.y = Y; break;
            }

            switch (_hAnchor)
            {
                case HorizontalAlignment.Left: bottomRight.x = bottomRight.x + parentRect.x; break;
                case HorizontalAlignment.Center: bottomRight.x = bottomRight.x + (parentRect.x + 0.5f * parentRect.width); break;
                case HorizontalAlignment.Right: bottomRight.x = bottomRight.x + (parentRect.x + parentRect.width); break;
            }

            switch (_vAnchor)
            {
                case VerticalAlignment.Top: bottomRight.y = bottomRight.y + parentRect.y; break;
                case VerticalAlignment.Center: bottomRight.y = bottomRight.y + (parentRect.y + 0.5f * parentRect.height); break;
                case VerticalAlignment.Bottom: bottomRight.y = bottomRight.y + (parentRect.y + parentRect.height); break;
            }


            return bottomRight;
        }

        public override UnityEngine.Rect ScreenRect
        {
            get
            {
                // With no parent, anchors are measured from an empty rect at the origin, so X and
                // Y act as absolute screen positions.
                var parentRect = Parent == null ? new Rect() : Parent.ScreenRect;
                var topLeft = CalcScreenTopLeft(parentRect);
                var bottomRight = CalcScreenBottomRight(parentRect);

                // Width and height come back from the two corners, so they equal Width and Height
                // whatever the alignments are.
                return new Rect(
                    topLeft.x, topLeft.y,
                    bottomRight.x - topLeft.x,
                    bottomRight.y - topLeft.y);
            }
        }



        /// <summary>
        /// Cancelling "hide" first stops a running hide from finishing afterwards. Recursion
        /// reaches only Container children; any other child and its subtree is skipped.
        /// </summary>
        public virtual void Show(bool children = false)
        {
            CancelEffect("hide");
            StartEffect("show");

            if (children)
            {
                foreach (var child in Children)
                {
                    if (child is Container)
                    {
                        (child as Container).Show(children);
                    }

                }
            }
        }

        /// <summary>
        /// Mirror of Show: a running show is cancelled before hide starts, and recursion again
        /// covers only Container children.
        /// </summary>
        public virtual void Hide(bool children = false)
        {
            CancelEffect("show");
            StartEffect("hide");


            if (children)
            {
                foreach (var child in Children)
                {
                    if (child is Container)
                    {
                        (child as Container).Hide(children);
                    }

                }
            }
        }


        public override void Update(float deltaTime)
        {
            // Effects advance before the children update.
            UpdateEffect(deltaTime);
            base.Update(deltaTime);
        }


        #region Effects System
        /// <summary>
        /// For each active group, collects the effects that still report IsActive and updates only
        /// those. A group with none left is queued as done. For example, in a group with one
        /// finished effect and one running effect, only the running one updates. Once it also ends,
        /// the next pass queues the group.
        /// </summary>
        private void UpdateEffect(float deltaTime)
        {
            // Update effects
            foreach (var group in _activeEffectGroups)
            {
                if (!_effects.ContainsKey(group))
                {
                    continue; // more safe to just continue after groups have changed (could happend explicitly in the future)
                }

                foreach (var effect in _effects[group])
                {
                    if (effect.IsActive())
                    {
                        _activeEffects.Add(effect);
                    }
                }

                // if there are any active effects in group, update them
                if (_activeEffects.Count > 0)
                {
                    for (int i = 0; i < _activeEffects.Count; i++)
                    {
                        _activeEffects[i].Update(deltaTime);
                    }
                }
                else
                {
                    _doneEffects.Add(group);
                }

                _activeEffects.Clear();
            }

            // cancel the finished effects
            if (_doneEffects.Count > 0)
            {
                // Done groups are handled after the loop because EffectDone removes them from
                // _activeEffectGroups, which must not change while it is being enumerated.
                _doneEffects.ForEach(effect => { EffectDone(effect); });
            }
            _doneEffects.Clear();
        }

        /// <summary>
        /// True from StartEffect("hide") until that group is cancelled or finishes. Drawable uses
        /// it to report itself as not substantial.
        /// </summary>
        protected bool IsHiding()
        {
            return _activeEffectGroups.Contains("hide");
        }

        /// <summary>
        /// Cancels every effect in the group and drops the group without raising OnEffectDone.
        /// Inactive groups are left alone.
        /// </summary>
        public void CancelEffect(string group)
        {
            if (_activeEffectGroups.Contains(group))
            {
                _effects[group].ForEach(effect => { effect.Cancel(); });
                _activeEffectGroups.Remove(group);
            }
        }

        /// <summary>
        /// Starting a group that is already active does nothing, so running effects are not
        /// restarted.
        /// </summary>
        public void StartEffect(string group)
        {
            if (!_activeEffectGroups.Contains(group))
            {
                // it is allowed to not have a group or Effects. Just invoke the "done" event right away
                if (_effects.ContainsKey(group)) // have this
                {
                    _effects[group].ForEach(effect => { effect.Start(); });
                    _activeEffectGroups.Add(group);
                } 
                else // or not (no need to clutter with None effects :)
                {
                    // The group is not in the active list at this point, so base EffectDone raises
                    // no OnEffectDone. Overrides still run: Drawable, for example, hides itself at
                    // once for a "hide" group with no effects.
                    EffectDone(group);
                }
            }
        }

        /// <summary>
        /// Only a group still in the active list raises OnEffectDone, so a cancelled group never
        /// reports completion.
        /// </summary>
        protected virtual void EffectDone(string group)
        {
            if (_activeEffectGroups.Contains(group))
            {
                _activeEffectGroups.Remove(group);
                OnEffectDone.Invoke(this, new ItemEventArgs<string>(group));
            }
        }

        public void AddEffect(string group, AbstractEffect effect)
        {
            // An effect without a target is bound to this container. One that already targets
            // another element keeps it.
            if (effect.Target == null)
            {
                effect.Target = this;
            }
            if (!_effects.ContainsKey(group))
            {
                _effects.Add(group, new List<AbstractEffect>());
            }
            // An effect added to a group that is already running is not started here.
            _effects[group].Add(effect);
        }

        /// <summary>
        /// Cancels the group's effects if it is running, then forgets the group entirely. No
        /// OnEffectDone is raised.
        /// </summary>
        public void RemoveEffectGroup(string group)
        {
            if (_effects.ContainsKey(group))
            {
                if (_activeEffectGroups.Contains(group))
                {
                    foreach (var effect in _effects[group])
                    {
                        effect.Cancel();
                    }
                    _activeEffectGroups.Remove(group);
                }
                _effects.Remove(group);
            }
        }

        public void AddShowEffect(AbstractEffect effect)
        {
            AddEffect("show", effect);
        }

        public void AddHideEffect(AbstractEffect effect)
        {
            AddEffect("hide", effect);
        }

        /// <summary>
        /// Blocks while any effect of an active group reports blocking; otherwise the answer comes
        /// from the children.
        /// </summary>
        public override bool IsBlocking()
        {
            foreach (string group in _activeEffectGroups)
            {
                foreach (var effect in _effects[group])
                {
                    if (effect.IsBlocking())
                    {
                        return true;
                    }
                }
            }
            return base.IsBlocking();
        }

        /// <summary>
        /// The effect is cancelled only if its group is running. The group entry stays even if its
        /// list becomes empty, so a later StartEffect makes it active and the next update completes
        /// it at once.
        /// </summary>
        internal void RemoveEffectFromGroup(EaseEaseEffect effect, string group)
        {
            if (_effects.ContainsKey(group))
            {
                if(_activeEffectGroups.Contains(group))
                    effect.Cancel();
                _effects[group].Remove(effect);
            }
        }
        #endregion
    }
}

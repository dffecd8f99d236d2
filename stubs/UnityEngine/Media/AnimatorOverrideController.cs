// Stand-in for the Unity engine: AnimatorOverrideController, a controller that swaps clips of another one.

using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Wraps a controller and replaces clips by name. The stand-in treats the overridden clip's
    /// name as the state name, so ctrl["SpecialA"] = clip gives state "SpecialA" that clip's length.
    /// </summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();
        private RuntimeAnimatorController _runtimeAnimatorController;

        public AnimatorOverrideController()
        {
        }

        /// <summary>
        /// The controller whose clips are overridden.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _runtimeAnimatorController; }
            set { _runtimeAnimatorController = value; }
        }

        /// <summary>
        /// The clip that replaces the clip of that name (reads the wrapped controller's clip when
        /// nothing overrides it).
        /// </summary>
        public AnimationClip this[string name]
        {
            get { return FindStateClip(name); }
            set
            {
                if (name == null)
                {
                    return;
                }
                Animator.RegisterName(name);
                _overrides[name] = value;
            }
        }

        public override int LayerCount
        {
            get
            {
                if (_runtimeAnimatorController != null)
                {
                    return _runtimeAnimatorController.LayerCount;
                }
                return base.LayerCount;
            }
            set { base.LayerCount = value; }
        }

        public override string DefaultState
        {
            get
            {
                if (base.DefaultState == null && _runtimeAnimatorController != null)
                {
                    return _runtimeAnimatorController.DefaultState;
                }
                return base.DefaultState;
            }
            set { base.DefaultState = value; }
        }

        internal override AnimationClip FindStateClip(string stateName)
        {
            AnimationClip clip;
            if (stateName != null && _overrides.TryGetValue(stateName, out clip) && clip != null)
            {
                return clip;
            }
            AnimationClip own = base.FindStateClip(stateName);
            if (own != null)
            {
                return own;
            }
            return _runtimeAnimatorController != null ? _runtimeAnimatorController.FindStateClip(stateName) : null;
        }
    }
}

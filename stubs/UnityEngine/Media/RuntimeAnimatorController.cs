// Stand-in for the Unity engine: RuntimeAnimatorController, the state machine an Animator runs (here: state clip lengths and layer count; the locomotion rules live in Animator).

using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds what the stand-in Animator needs from a controller: which clip a state plays (for its
    /// length), how many layers there are, and the state entered at start. The states change
    /// through Play and CrossFade and the Animator's own locomotion rule table (Animator.cs).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        private readonly Dictionary<string, AnimationClip> _stateClips = new Dictionary<string, AnimationClip>();
        private int _layerCount = 1;
        private string _defaultState;

        public RuntimeAnimatorController()
        {
        }

        /// <summary>
        /// Stand-in (host side): names the clip a state plays; the state's length becomes the
        /// clip's length. stateName is the bare state name ("Idle").
        /// </summary>
        public void SetStateClip(string stateName, AnimationClip clip)
        {
            if (stateName == null)
            {
                return;
            }
            Animator.RegisterName(stateName);
            _stateClips[stateName] = clip;
        }

        /// <summary>
        /// Stand-in (host side): number of layers (1 unless set).
        /// </summary>
        public virtual int LayerCount
        {
            get { return _layerCount; }
            set { _layerCount = value < 1 ? 1 : value; }
        }

        /// <summary>
        /// Stand-in (host side): bare name of the state layer 0 enters when the controller is
        /// assigned to an Animator that has no state yet (null: none).
        /// </summary>
        public virtual string DefaultState
        {
            get { return _defaultState; }
            set
            {
                _defaultState = value;
                if (value != null)
                {
                    Animator.RegisterName(value);
                }
            }
        }

        /// <summary>
        /// The clip named for a state, or null.
        /// </summary>
        internal virtual AnimationClip FindStateClip(string stateName)
        {
            AnimationClip clip;
            if (stateName != null && _stateClips.TryGetValue(stateName, out clip))
            {
                return clip;
            }
            return null;
        }
    }
}

// Stand-in for the Unity engine: AnimatorStateInfo, a snapshot of one Animator layer's state.

namespace UnityEngine
{
    /// <summary>
    /// Snapshot of an Animator layer state. nameHash is the hash of the full path
    /// ("Base Layer.Idle"); IsName accepts the full path or the bare state name. The default value
    /// (new AnimatorStateInfo()) has nameHash 0.
    /// </summary>
    public struct AnimatorStateInfo
    {
        private int _nameHash;
        private int _shortNameHash;
        private float _normalizedTime;
        private float _length;

        internal AnimatorStateInfo(int nameHash, int shortNameHash, float normalizedTime, float length)
        {
            _nameHash = nameHash;
            _shortNameHash = shortNameHash;
            _normalizedTime = normalizedTime;
            _length = length;
        }

        public int nameHash
        {
            get { return _nameHash; }
        }

        /// <summary>
        /// Played fraction of the state: the integer part counts completed cycles (it keeps
        /// growing past 1).
        /// </summary>
        public float normalizedTime
        {
            get { return _normalizedTime; }
        }

        /// <summary>
        /// Length of the state in seconds.
        /// </summary>
        public float length
        {
            get { return _length; }
        }

        /// <summary>
        /// True when the hash of name equals the full-path hash or the bare-name hash.
        /// </summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == _nameHash || (_shortNameHash != 0 && hash == _shortNameHash);
        }
    }
}

// Stand-in for the Unity engine: OffMeshLink, a link between two points kept as told.

namespace UnityEngine
{
    /// <summary>
    /// Only stores its settings, unlike Unity, where an activated link lets agents cross.
    /// </summary>
    public class OffMeshLink : Behaviour
    {
        private bool _biDirectional = true;
        private bool _activated = true;
        private Transform _startTransform;
        private Transform _endTransform;

        public OffMeshLink()
        {
        }

        public bool biDirectional
        {
            get { return _biDirectional; }
            set { _biDirectional = value; }
        }

        public bool activated
        {
            get { return _activated; }
            set { _activated = value; }
        }

        public Transform startTransform
        {
            get { return _startTransform; }
            set { _startTransform = value; }
        }

        public Transform endTransform
        {
            get { return _endTransform; }
            set { _endTransform = value; }
        }
    }
}

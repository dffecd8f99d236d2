// Stand-in for the Unity engine: NavMeshHit, the result of a NavMesh query.

namespace UnityEngine
{
    public struct NavMeshHit
    {
        private Vector3 _position;
        private float _distance;
        private bool _hit;

        internal NavMeshHit(Vector3 position, float distance, bool hit)
        {
            _position = position;
            _distance = distance;
            _hit = hit;
        }

        /// <summary>
        /// The point found on the navigable surface.
        /// </summary>
        public Vector3 position
        {
            get { return _position; }
            set { _position = value; }
        }

        public float distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        public bool hit
        {
            get { return _hit; }
            set { _hit = value; }
        }
    }
}

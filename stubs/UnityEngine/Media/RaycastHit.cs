// Stand-in for the Unity engine: RaycastHit, what a Physics ray test reports.

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Collider _collider;
        private Vector3 _point;
        private Vector3 _normal;
        private float _distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            _collider = collider;
            _point = point;
            _normal = normal;
            _distance = distance;
        }

        public Collider collider
        {
            get { return _collider; }
        }

        /// <summary>
        /// World-space point where the ray met the collider.
        /// </summary>
        public Vector3 point
        {
            get { return _point; }
            set { _point = value; }
        }

        /// <summary>
        /// World-space surface normal at the point.
        /// </summary>
        public Vector3 normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        /// <summary>
        /// Distance from the ray's origin to the point.
        /// </summary>
        public float distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        public Transform transform
        {
            get { return _collider != null ? _collider.transform : null; }
        }

        /// <summary>
        /// Texture coordinate at the point: always zero (no triangles are tested).
        /// </summary>
        public Vector2 textureCoord
        {
            get { return Vector2.zero; }
        }
    }
}

// Stand-in for the Unity engine: BoxCollider, a box in the transform's local space (oriented in world space).

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private Vector3 _size = Vector3.one;

        public BoxCollider()
        {
        }

        /// <summary>
        /// Center of the box in local space.
        /// </summary>
        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        /// <summary>
        /// Size of the box in local space.
        /// </summary>
        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Half the size.
        /// </summary>
        public Vector3 extents
        {
            get { return _size * 0.5f; }
            set { _size = value * 2f; }
        }

        internal override Bounds ComputeWorldBounds()
        {
            return ColliderMath.TransformBox(transform.localToWorldMatrix, _center, _size);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            normal = Vector3.zero;
            Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
            Vector3 localOrigin = worldToLocal.MultiplyPoint(origin);
            // Not renormalized: t along it stays a world distance.
            Vector3 localDirection = worldToLocal.MultiplyVector(direction);

            Vector3 half = new Vector3(System.Math.Abs(_size.x), System.Math.Abs(_size.y), System.Math.Abs(_size.z)) * 0.5f;
            int axis;
            float sign;
            if (!ColliderMath.RayBox(localOrigin, localDirection, _center - half, _center + half, out distance, out axis, out sign) || distance > maxDistance)
            {
                return false;
            }
            normal = ColliderMath.NormalToWorld(worldToLocal, ColliderMath.AxisVector(axis, sign));
            return true;
        }
    }
}

// Stand-in for the Unity engine: SphereCollider, a sphere in the transform's local space.

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private float _radius = 0.5f;

        public SphereCollider()
        {
        }

        /// <summary>
        /// Center in local space.
        /// </summary>
        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        /// <summary>
        /// Radius in local units, scaled by the largest axis scale of the transform.
        /// </summary>
        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        internal override Bounds ComputeWorldBounds()
        {
            Vector3 worldCenter;
            float worldRadius;
            WorldSphere(out worldCenter, out worldRadius);
            return new Bounds(worldCenter, Vector3.one * (2f * worldRadius));
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 worldCenter;
            float worldRadius;
            WorldSphere(out worldCenter, out worldRadius);
            if (!ColliderMath.RaySphere(origin, direction, worldCenter, worldRadius, out distance) || distance > maxDistance)
            {
                return false;
            }
            normal = (origin + direction * distance - worldCenter).normalized;
            return true;
        }

        private void WorldSphere(out Vector3 worldCenter, out float worldRadius)
        {
            Matrix4x4 localToWorld = transform.localToWorldMatrix;
            Vector3 scale = ColliderMath.AxisScale(localToWorld);
            worldCenter = localToWorld.MultiplyPoint(_center);
            worldRadius = System.Math.Abs(_radius) * System.Math.Max(scale.x, System.Math.Max(scale.y, scale.z));
        }
    }
}

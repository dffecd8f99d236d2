// Stand-in for the Unity engine: CapsuleCollider, a capsule along a local axis.

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private float _radius = 0.5f;
        private float _height = 2f;
        private int _direction = 1;

        public CapsuleCollider()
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

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        /// <summary>
        /// Total height including both caps.
        /// </summary>
        public float height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Local axis of the capsule: 0 = X, 1 = Y, 2 = Z.
        /// </summary>
        public int direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        /// <summary>
        /// The box is computed whether or not the collider is enabled or its GameObject active,
        /// unlike Unity, where bounds is an empty box in those cases.
        /// </summary>
        internal override Bounds ComputeWorldBounds()
        {
            return CapsuleShape.WorldBounds(transform.localToWorldMatrix, _center, _radius, _height, _direction);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            return CapsuleShape.Raycast(transform.localToWorldMatrix, _center, _radius, _height, _direction, origin, dir, maxDistance, out distance, out normal);
        }
    }

    /// <summary>
    /// Capsule placed by a transform, shared by CapsuleCollider and CharacterController. A
    /// non-uniform scale is approximated: the radius takes the larger scale of the two cross
    /// axes.
    /// </summary>
    internal static class CapsuleShape
    {
        public static void ToWorld(Matrix4x4 localToWorld, Vector3 center, float radius, float height, int direction, out Vector3 p0, out Vector3 p1, out float worldRadius)
        {
            Vector3 scale = ColliderMath.AxisScale(localToWorld);
            float axisScale;
            float crossScale;
            switch (direction)
            {
                case 0:
                    axisScale = scale.x;
                    crossScale = System.Math.Max(scale.y, scale.z);
                    break;
                case 2:
                    axisScale = scale.z;
                    crossScale = System.Math.Max(scale.x, scale.y);
                    break;
                default:
                    axisScale = scale.y;
                    crossScale = System.Math.Max(scale.x, scale.z);
                    break;
            }

            worldRadius = System.Math.Abs(radius) * crossScale;
            float worldHalf = System.Math.Abs(height) * 0.5f * axisScale;
            float segmentHalf = System.Math.Max(0f, worldHalf - worldRadius);

            Vector3 worldCenter = localToWorld.MultiplyPoint(center);
            Vector3 worldAxis = localToWorld.MultiplyVector(ColliderMath.AxisVector(direction == 0 || direction == 2 ? direction : 1, 1f));
            Vector3 unitAxis = worldAxis.magnitude > 0f ? worldAxis.normalized : Vector3.zero;
            p0 = worldCenter - unitAxis * segmentHalf;
            p1 = worldCenter + unitAxis * segmentHalf;
        }

        public static Bounds WorldBounds(Matrix4x4 localToWorld, Vector3 center, float radius, float height, int direction)
        {
            Vector3 p0;
            Vector3 p1;
            float r;
            ToWorld(localToWorld, center, radius, height, direction, out p0, out p1, out r);
            Vector3 min = new Vector3(System.Math.Min(p0.x, p1.x) - r, System.Math.Min(p0.y, p1.y) - r, System.Math.Min(p0.z, p1.z) - r);
            Vector3 max = new Vector3(System.Math.Max(p0.x, p1.x) + r, System.Math.Max(p0.y, p1.y) + r, System.Math.Max(p0.z, p1.z) + r);
            return ColliderMath.FromMinMax(min, max);
        }

        public static bool Raycast(Matrix4x4 localToWorld, Vector3 center, float radius, float height, int direction, Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 p0;
            Vector3 p1;
            float r;
            ToWorld(localToWorld, center, radius, height, direction, out p0, out p1, out r);
            if (!ColliderMath.RayCapsule(origin, dir, p0, p1, r, out distance, out normal) || distance > maxDistance)
            {
                return false;
            }
            return true;
        }
    }
}

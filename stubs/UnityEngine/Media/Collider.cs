// Stand-in for the Unity engine: Collider, the base of the shapes that Physics ray tests hit.

namespace UnityEngine
{
    /// <summary>
    /// A shape on a GameObject. The subclasses describe the shape in the transform's local space;
    /// bounds and ray tests are computed from it in world space. There is no simulation: no
    /// contacts; trigger messages come from the overlap test of Physics.StepTriggers.
    /// </summary>
    public class Collider : Component
    {
        private bool _enabled = true;
        private bool _isTrigger;

        public Collider()
        {
        }

        /// <summary>
        /// A disabled collider is skipped by ray tests.
        /// </summary>
        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger
        {
            get { return _isTrigger; }
            set { _isTrigger = value; }
        }

        /// <summary>
        /// World-space axis-aligned box around the shape.
        /// </summary>
        public Bounds bounds
        {
            get { return ComputeWorldBounds(); }
        }

        /// <summary>
        /// World bounds of the shape; the base collider has no shape (a point at the transform).
        /// </summary>
        internal virtual Bounds ComputeWorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>
        /// Ray test against the shape. direction is normalized; distance is in world units.
        /// A ray that starts inside the shape does not hit it (as in the engine).
        /// </summary>
        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }
}

// Stand-in for the Unity engine: CharacterController, hit by ray tests as an upright capsule.

namespace UnityEngine
{
    /// <summary>
    /// Only its presence is used by the scripts; for ray tests and bounds it is an upright capsule
    /// of the engine's default shape (radius 0.5, height 2, centered on the transform).
    /// </summary>
    public class CharacterController : Collider
    {
        private const float DefaultRadius = 0.5f;
        private const float DefaultHeight = 2f;

        public CharacterController()
        {
        }

        internal override Bounds ComputeWorldBounds()
        {
            return CapsuleShape.WorldBounds(transform.localToWorldMatrix, Vector3.zero, DefaultRadius, DefaultHeight, 1);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            return CapsuleShape.Raycast(transform.localToWorldMatrix, Vector3.zero, DefaultRadius, DefaultHeight, 1, origin, direction, maxDistance, out distance, out normal);
        }
    }
}

// Stand-in for the Unity engine: MeshCollider, hit by ray tests through the world bounds of its mesh.

namespace UnityEngine
{
    /// <summary>
    /// Keeps its mesh and flags; ray tests use the world-space bounds of the mesh (no triangles).
    /// </summary>
    public class MeshCollider : Collider
    {
        private Mesh _sharedMesh;
        private bool _convex;
        private bool _smoothSphereCollisions;

        public MeshCollider()
        {
        }

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        public bool convex
        {
            get { return _convex; }
            set { _convex = value; }
        }

        public bool smoothSphereCollisions
        {
            get { return _smoothSphereCollisions; }
            set { _smoothSphereCollisions = value; }
        }

        internal override Bounds ComputeWorldBounds()
        {
            if (_sharedMesh == null)
            {
                return base.ComputeWorldBounds();
            }
            Bounds local = _sharedMesh.bounds;
            return ColliderMath.TransformBox(transform.localToWorldMatrix, local.center, local.size);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            if (_sharedMesh == null)
            {
                distance = 0f;
                normal = Vector3.zero;
                return false;
            }
            return ColliderMath.RayBounds(origin, direction, ComputeWorldBounds(), maxDistance, out distance, out normal);
        }
    }
}

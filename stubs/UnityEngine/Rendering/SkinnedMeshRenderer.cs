// Stand-in for the Unity engine: SkinnedMeshRenderer (holds its mesh; no skinning, so a bake copies the mesh as it is).
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Fills mesh with sharedMesh's data (the bind pose, as nothing is animated here).</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                return;
            }
            if (sharedMesh == null)
            {
                mesh.Clear();
                return;
            }
            mesh.CopyFrom(sharedMesh);
        }

        internal override Mesh BoundsMesh()
        {
            return sharedMesh;
        }
    }
}

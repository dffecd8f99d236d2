// Stand-in for the Unity engine: Graphics (nothing is drawn; DrawMesh calls are kept per frame for read-back).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Stand-in read-back: one Graphics.DrawMesh call of the current frame.</summary>
    public sealed class DrawCall
    {
        internal DrawCall(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
        {
            Mesh = mesh;
            Matrix = matrix;
            Material = material;
            Layer = layer;
            Camera = camera;
            SubmeshIndex = submeshIndex;
        }

        public Mesh Mesh { get; }

        public Matrix4x4 Matrix { get; }

        public Material Material { get; }

        public int Layer { get; }

        /// <summary>Null when the mesh was drawn for every camera.</summary>
        public Camera Camera { get; }

        public int SubmeshIndex { get; }
    }

    public static class Graphics
    {
        private static List<DrawCall> _drawCalls = new List<DrawCall>();

        /// <summary>
        /// Stand-in read-back: the DrawMesh calls made since the frame started, in call order.
        /// Each frame gets a new list, so a list read earlier keeps that frame's calls.
        /// </summary>
        public static IReadOnlyList<DrawCall> DrawCalls
        {
            get { return _drawCalls.AsReadOnly(); }
        }

        /// <summary>Stand-in read-back: the target of the last Blit/BlitMultiTap/SetRenderTarget.</summary>
        public static RenderTexture LastRenderTarget { get; private set; }

        /// <summary>Called by the frame loop at the start of every frame.</summary>
        internal static void BeginFrame()
        {
            _drawCalls = new List<DrawCall>();
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer,
            Camera camera = null, int submeshIndex = 0)
        {
            _drawCalls.Add(new DrawCall(mesh, matrix, material, layer, camera, submeshIndex));
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer,
            Camera camera = null, int submeshIndex = 0)
        {
            DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer, camera, submeshIndex);
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null)
        {
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
            Target(dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            Target(dest);
        }

        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets)
        {
            Target(dest);
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            Target(rt);
        }

        private static void Target(RenderTexture rt)
        {
            LastRenderTarget = rt;
            if (rt != null)
            {
                rt.MarkCreated();
            }
        }
    }
}

// Stand-in for the Unity engine: Mesh (real vertex/index storage and bounds; nothing is uploaded or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Vertex attributes and per-submesh index arrays are cloned on every get and set, so callers
    /// never share arrays with the mesh. Bounds change only through the bounds setter,
    /// RecalculateBounds, Clear or CopyFrom.
    /// </summary>
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Color[] _colors = new Color[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
        }

        /// <summary>A copy of the array, as in Unity (each get copies).</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])_colors.Clone(); }
            set { _colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        /// <summary>All submeshes' triangles in order; setting makes one submesh.</summary>
        public int[] triangles
        {
            get
            {
                int total = 0;
                foreach (int[] sub in _subMeshes)
                {
                    total += sub.Length;
                }
                int[] result = new int[total];
                int at = 0;
                foreach (int[] sub in _subMeshes)
                {
                    sub.CopyTo(result, at);
                    at += sub.Length;
                }
                return result;
            }
            set
            {
                // Unlike Unity, this setter checks neither that indices are below vertexCount nor
                // that the length is a multiple of three. It also leaves bounds as they were,
                // where Unity recalculates them on assignment.
                _subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
            }
        }

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                while (_subMeshes.Count > value)
                {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                }
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new int[0]);
                }
            }
        }

        public int vertexCount
        {
            get { return _vertices.Length; }
        }

        /// <summary>Always readable here.</summary>
        public bool isReadable
        {
            get { return true; }
        }

        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public int[] GetIndices(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count)
            {
                Debug.LogError("Failed getting indices. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])_subMeshes[submesh].Clone();
        }

        /// <summary>The box around the vertices (empty at the origin when there are none).</summary>
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 v in _vertices)
            {
                if (v.x < minX) minX = v.x;
                if (v.y < minY) minY = v.y;
                if (v.z < minZ) minZ = v.z;
                if (v.x > maxX) maxX = v.x;
                if (v.y > maxY) maxY = v.y;
                if (v.z > maxZ) maxZ = v.z;
            }
            _bounds = new Bounds(
                new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        /// <summary>Removes all vertex data and indices.</summary>
        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _subMeshes = new List<int[]> { new int[0] };
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>Replaces this mesh's data with a copy of source's (for instances and bakes).</summary>
        internal void CopyFrom(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            _normals = (Vector3[])source._normals.Clone();
            _uv = (Vector2[])source._uv.Clone();
            _colors = (Color[])source._colors.Clone();
            _subMeshes = new List<int[]>();
            foreach (int[] sub in source._subMeshes)
            {
                _subMeshes.Add((int[])sub.Clone());
            }
            _bounds = source._bounds;
        }
    }
}

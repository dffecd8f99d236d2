// Stand-in for the Unity engine: Renderer and MeshRenderer (hold materials and flags, draw nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        // Materials this renderer made (or was given through material/materials) as its own instances.
        private readonly HashSet<Material> _instances = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        /// <summary>True while the renderer is enabled on an active GameObject (there is no culling).</summary>
        public bool isVisible
        {
            get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { SetSlot0(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>As in Unity: the first get replaces the shared material with a copy owned by this renderer.</summary>
        public Material material
        {
            get
            {
                if (_materials.Length == 0)
                {
                    return null;
                }
                _materials[0] = Instance(_materials[0]);
                return _materials[0];
            }
            set
            {
                SetSlot0(value);
                if (value != null)
                {
                    _instances.Add(value);
                }
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    _materials[i] = Instance(_materials[i]);
                }
                return (Material[])_materials.Clone();
            }
            set
            {
                _materials = value == null ? new Material[0] : (Material[])value.Clone();
                foreach (Material m in _materials)
                {
                    if (m != null)
                    {
                        _instances.Add(m);
                    }
                }
            }
        }

        /// <summary>World-space box around the mesh drawn (at the transform's position when there is none).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh();
                Transform t = transform;
                if (mesh == null)
                {
                    return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                if (t == null)
                {
                    return local;
                }
                Matrix4x4 toWorld = t.localToWorldMatrix;
                Vector3 c = local.center;
                Vector3 e = new Vector3(local.size.x * 0.5f, local.size.y * 0.5f, local.size.z * 0.5f);
                float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
                float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        c.x + ((i & 1) != 0 ? e.x : -e.x),
                        c.y + ((i & 2) != 0 ? e.y : -e.y),
                        c.z + ((i & 4) != 0 ? e.z : -e.z));
                    Vector3 w = toWorld.MultiplyPoint(corner);
                    if (w.x < minX) minX = w.x;
                    if (w.y < minY) minY = w.y;
                    if (w.z < minZ) minZ = w.z;
                    if (w.x > maxX) maxX = w.x;
                    if (w.y > maxY) maxY = w.y;
                    if (w.z > maxZ) maxZ = w.z;
                }
                return new Bounds(
                    new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                    new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
            }
        }

        /// <summary>The mesh whose bounds the renderer reports; null for renderers without one.</summary>
        internal virtual Mesh BoundsMesh()
        {
            // Renderers that keep this default, SpriteRenderer among them, report a zero-size box
            // at their position, whereas in Unity a SpriteRenderer's bounds cover its sprite.
            return null;
        }

        private void SetSlot0(Material value)
        {
            if (_materials.Length == 0)
            {
                _materials = new Material[1];
            }
            _materials[0] = value;
        }

        private Material Instance(Material shared)
        {
            if (shared == null || _instances.Contains(shared))
            {
                return shared;
            }
            Material copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            _instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }
}

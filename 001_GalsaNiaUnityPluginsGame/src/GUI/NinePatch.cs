/*
 * Draws a texture region as a nine-slice GUI element. The four margins split both the source
 * region and the target rectangle into a 3x3 grid, so the corners keep their pixel size while the
 * edges and centre stretch with Width and Height. A 16-vertex mesh is rebuilt whenever the
 * margins, size, source region or texture change. A material using the GUI/Sprite shader carries
 * the texture, colour and saturation. Setters recompute the regions before the mesh, because the
 * mesh reads them. Draw hands the mesh and material to an IGuiRenderTarget, and DestroyResouces
 * frees the material and empties the mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class NinePatch : Drawable
    {
        #region Fields

        #region Transient Fields

        private Material _material;
        private readonly Mesh _mesh = new Mesh();

        /// <summary>
        /// The source and target regions inset by the margins, recomputed in UpdateRegions.
        /// </summary>
        private Rect _innerSourceRegion = new Rect();
        private Rect _innerTargetRegion = new Rect();

        #endregion

        #region Basic Fields

        private Color _color = new Color(1.0f, 1.0f, 1.0f);

        #region Target Field
        /// <summary>
        /// Always placed at the origin and sized to Width by Height.
        /// </summary>
        private Rect _targetRegion;
        private int _marginLeft;
        private int _marginRight;
        private int _marginTop;
        private int _marginBottom;
        #endregion

        #region Source Fields
        private Rect _sourceRegion;
        private float _saturation = 1.0f;
        private Texture _textureAtlas;
        #endregion

        #endregion
        #endregion

        public NinePatch(string name) : base(name)
        {
            _material = null;
            // These go through the overriding setters, so the regions and mesh are first built
            // here.
            Width = 100;
            Height = 100;
        }

        public override void Draw(IGuiRenderTarget target)
        {
            // Nothing of this patch is drawn until a mesh exists; base.Draw runs either way.
            if (_mesh.vertexCount > 0 && Visible)
            {
                target.Draw(_mesh, _material, ScreenTopLeft, ScreenBottomRight, ZDepth);
            }

            base.Draw(target);
        }

        #region Target

        public int MarginLeft
        {
            get { return _marginLeft; }
            set
            {
                // Unchanged values skip the rebuild. When a value changes, the regions are updated
                // before the mesh because the mesh reads them.
                if (_marginLeft != value)
                {
                    _marginLeft = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginRight
        {
            get { return _marginRight; }
            set
            {
                if (_marginRight != value)
                {
                    _marginRight = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginTop
        {
            get { return _marginTop; }
            set
            {
                if (_marginTop != value)
                {
                    _marginTop = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public int MarginBottom
        {
            get { return _marginBottom; }
            set
            {
                if (_marginBottom != value)
                {
                    _marginBottom = value;
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        private void UpdateRegions()
        {
            _targetRegion.x = 0;
            _targetRegion.y = 0;
            _targetRegion.width = Width;
            _targetRegion.height = Height;

            // For example, a 64x64 source at the origin with 8 pixel margins gives an inner source
            // of 8, 8, 48, 48.
            _innerSourceRegion = new Rect(
                _sourceRegion.xMin + _marginLeft,
                _sourceRegion.yMin + _marginTop,
                _sourceRegion.width - _marginLeft - _marginRight,
                _sourceRegion.height - _marginTop - _marginBottom);

            // For the same margins on a 200x100 target, the inner target is 8, 8, 184, 84, so the
            // corners stay 8 pixels wide.
            _innerTargetRegion = new Rect(
                _targetRegion.xMin + _marginLeft,
                _targetRegion.yMin + _marginTop,
                _targetRegion.width - _marginLeft - _marginRight,
                _targetRegion.height - _marginTop - _marginBottom);
        }

        public override int Width
        {
            // Rebuilds on every set, even if the value has not changed.
            set
            {
                base.Width = value;
                UpdateRegions();
                RebuildMesh();
            }
        }

        public override int Height
        {
            set
            {
                base.Height = value;
                UpdateRegions();
                RebuildMesh();
            }
        }

        #endregion

        #region Source

        public Rect SourceRegion
        {
            get { return _sourceRegion; }
            set
            {
                if (_sourceRegion != value)
                {
                    _sourceRegion = value;
                    // The inner source region is recomputed before the mesh, which reads it.
                    UpdateRegions();
                    RebuildMesh();
                    UpdateProperties();
                }
            }
        }

        public Texture TextureAtlas
        {
            get
            {
                return _textureAtlas;
            }
            set
            {
                if (_textureAtlas != value)
                {
                    _textureAtlas = value;
                    // Remakes the material for the new texture and the mesh, because the atlas
                    // size feeds the UVs.
                    Rebuild();
                    UpdateProperties();
                }
            }
        }

        public override Color Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    RebuildMaterial();
                    UpdateProperties();
                }
            }
        }

        public float Saturation
        {
            get { return _saturation; }
            set
            {
                if (_saturation != value)
                {
                    _saturation = value;
                    RebuildMaterial();
                    UpdateProperties();
                }
            }
        }

        private void ValidateSourceRegion()
        {
            // A source region with zero width or height is widened to the whole atlas, then the
            // regions and mesh are rebuilt.
            if (_textureAtlas != null && _sourceRegion.width * _sourceRegion.height == 0)
            {
                _sourceRegion.x = 0;
                _sourceRegion.y = 0;
                _sourceRegion.width = _textureAtlas.width;
                _sourceRegion.height = _textureAtlas.height;

                UpdateRegions();
                RebuildMesh();
                UpdateProperties();
            }
        }

        #endregion



        private void Rebuild()
        {
            RebuildMaterial();
            RebuildMesh();
        }

        private void RebuildMaterial()
        {
            RebuildMaterial(_textureAtlas, _color, _saturation);
        }

        private void RebuildMaterial(Texture texture, Color color, float saturation)
        {
            // A new material is made on each colour, saturation or texture change; the previous
            // one is destroyed first.
            if (_material != null)
            {
                MonoBehaviour.DestroyImmediate(_material);
            }
            _material = new Material(Shader.Find("GUI/Sprite"));
            _material.mainTexture = texture;
            _material.color = color;
            _material.SetFloat("_Saturation", saturation);
        }

        protected override void DestroyResouces(ResourceManager resources)
        {
            MonoBehaviour.DestroyImmediate(_material);
            _material = null;
            _mesh.Clear();
        }

        // Set the mesh data to match the properties above.
        private void RebuildMesh()
        {
            // A zero or negative size leaves the previous mesh untouched.
            if (Width > 0 && Height > 0)
            {
                // UVs are normalized by the atlas size; without an atlas, the source region's own
                // size is used instead.
                float textureAtlasWidth = (_textureAtlas != null) ? _textureAtlas.width : _sourceRegion.width;
                float textureAtlasHeight = (_textureAtlas != null) ? _textureAtlas.height : _sourceRegion.height;

                // The four grid lines across the target, normalized to 0..1: a width of 200 with 8
                // pixel margins gives 0, 0.04, 0.96, 1.
                float[] uh = new float[4] {
                    _targetRegion.xMin / Width,
                    _innerTargetRegion.xMin / Width,
                    _innerTargetRegion.xMax / Width,
                    _targetRegion.xMax / Width
                };

                float[] vh = new float[4] {
                    _targetRegion.yMin / Height,
                    _innerTargetRegion.yMin / Height,
                    _innerTargetRegion.yMax / Height,
                    _targetRegion.yMax / Height
                };

                // The same lines across the atlas: a 256 wide atlas, a source spanning 64 to 128
                // and 8 pixel margins give 0.25, 0.28125, 0.46875, 0.5.
                float[] uv = new float[4] {
                    _sourceRegion.xMin / textureAtlasWidth,
                    _innerSourceRegion.xMin / textureAtlasWidth,
                    _innerSourceRegion.xMax / textureAtlasWidth,
                    _sourceRegion.xMax / textureAtlasWidth
                };

                float[] vv = new float[4] {
                    _sourceRegion.yMin / textureAtlasHeight,
                    _innerSourceRegion.yMin / textureAtlasHeight,
                    _innerSourceRegion.yMax / textureAtlasHeight,
                    _sourceRegion.yMax / textureAtlasHeight
                };

                List<Vector2> uvs = new List<Vector2>(16);
                List<Vector3> verts = new List<Vector3>(16);
                List<Color> colors = new List<Color>(16);

                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        // Rows go downward as negative y. v is taken as 1 - v because region y
                        // counts from the top while texture v counts from the bottom.
                        verts.Add(new Vector3(uh[x], -vh[y]));
                        uvs.Add(new Vector2(uv[x], 1.0f - vv[y]));
                        // Vertex colours stay white; the tint comes from the material colour.
                        colors.Add(new Color(1, 1, 1));
                    }
                }


                // Nine cells, two triangles each, three indices per triangle: 54 indices.
                List<Int32> tris = new List<int>(54);
                for (int y = 0; y < 3; y++)
                {
                    for (int x = 0; x < 3; x++)
                    {
                        // i is a cell's top-left vertex; i+1 is to its right, i+4 below it and i+5
                        // diagonal. The centre cell has i = 5, giving triangles 5, 6, 10 and 5,
                        // 10, 9.
                        int i = 4 * y + x;
                        tris.Add(i);
                        tris.Add(i + 1);
                        tris.Add(i + 5);

                        tris.Add(i);
                        tris.Add(i + 5);
                        tris.Add(i + 4);
                    }
                }

                // Clearing first drops the old index data before the new vertices are assigned.
                _mesh.Clear();

                _mesh.vertices = verts.ToArray();
                _mesh.colors = colors.ToArray();
                _mesh.uv = uvs.ToArray();

                _mesh.triangles = tris.ToArray();

                _mesh.RecalculateBounds();
            }
        }

    }
}

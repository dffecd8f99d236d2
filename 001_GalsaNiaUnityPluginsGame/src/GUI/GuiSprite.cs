/*
 * Draws a rectangle textured with a region of a texture atlas. The sprite keeps one unit quad
 * mesh, whose UVs cover SourceRegion. It also keeps one material, whose shader depends on
 * IgnoreAlpha and Flip and whose texture, tint and saturation follow TextureAtlas, Color and
 * Saturation. Changing those properties rebuilds the mesh or material at once. Draw passes the
 * mesh and material to the render target with the screen corners and depth; Destroy frees the
 * material and empties the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using NGui = GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.Game.Core.Util.EventArguments;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class GuiSprite : Drawable, System.ICloneable
    {
        /// <summary>
        /// Created once and rebuilt in place. Its vertices span 0 to 1 in x and 0 to -1 in y.
        /// </summary>
        private Mesh _quadMesh = new Mesh();
        /// <summary>
        /// Created lazily by RebuildMaterial. Null means the next rebuild creates a new material.
        /// </summary>
        private Material _material;
        private Color _color = new Color(1, 1, 1);
        private float _saturation = 1f;
        private bool _ignoreAlpha;
        private bool _flip;
        private Rect _sourceRegion;
        private Texture _textureAtlas;

        /// <summary>
        /// Clearing the material forces RebuildMaterial to create a new one with the shader for the
        /// new flag.
        /// </summary>
        public bool IgnoreAlpha
        {
            set
            {
                _ignoreAlpha = value;
                _material = null;
                RebuildMaterial();
            }
        }

        public bool Flip
        {
            set
            {
                _flip = value;
                _material = null;
                RebuildMaterial();
            }
        }


        public Rect SourceRegion
        {
            get 
            { 
                return _sourceRegion; 
            }
            set 
            {
                // Only a changed region rebuilds the UVs and pulls properties.
                if (_sourceRegion != value)
                {
                    _sourceRegion = value;
                    RebuildQuadMesh();
                    UpdateProperties();
                }
            }
        }

        public Texture TextureAtlas
        {
            get { return _textureAtlas; }
            set
            {
                if (_textureAtlas != value)
                {
                    _textureAtlas = value;
                    Rebuild();
                    UpdateProperties();
                }
            }
        }

        public override Color Color
        {
            get
            {
                return _color;
            }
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
            get
            {
                return _saturation;
            }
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


        public GuiSprite(string name)
            : base(name)
        {
            _material = null;
            // Default size is 100 by 100. With no texture yet, Rebuild leaves every UV at zero.
            Width = Height = 100;

            Rebuild();
        }

        public override void Draw(IGuiRenderTarget target)
        {
            // The vertex check skips drawing once DestroyResouces has emptied the mesh. Children
            // are drawn whatever this sprite's visibility.
            if (_quadMesh.vertexCount > 0 && Visible)
            {
                ValidateSourceRegion();
                target.Draw(_quadMesh, _material, ScreenTopLeft, ScreenBottomRight, ZDepth);
            }

            base.Draw(target);
        }

        private void Rebuild()
        {
            RebuildMaterial();
            RebuildQuadMesh();
        }

        private void ValidateSourceRegion()
        {
            // A region with zero width or height is widened to the whole texture at draw time. For
            // example, a 256 by 128 atlas with no region set gets (0, 0, 256, 128).
            if (_textureAtlas != null && _sourceRegion.width * _sourceRegion.height == 0)
            {
                _sourceRegion.x = 0;
                _sourceRegion.y = 0;
                _sourceRegion.width = _textureAtlas.width;
                _sourceRegion.height = _textureAtlas.height;
                RebuildQuadMesh();
                UpdateProperties();
            }
        }

        private void RebuildMaterial()
        {
            RebuildMaterial(_textureAtlas, _color, _saturation);
        }

        private void RebuildMaterial(Texture texture, Color color, float saturation)
        {
            // When both IgnoreAlpha and Flip are set, the IgnoreAlpha shader is used.
            if (_material == null)
            {
                if (_ignoreAlpha)
                {
                    _material = new Material(Shader.Find("GUI/SpriteIgnoreAlpha"));
                }
                else if (_flip)
                {
                    _material = new Material(Shader.Find("GUI/SpriteFlip"));
                }
                else
                {
                    _material = new Material(Shader.Find("GUI/Sprite"));
                }
            }

            // Runs on every rebuild, so texture, tint and saturation are reapplied to an existing
            // material.
            _material.mainTexture = texture;
            _material.color = color;
            _material.SetFloat("_Saturation", saturation);
        }

        private void RebuildQuadMesh()
        {
            Vector2 uvMin = new Vector2();
            Vector2 uvMax = new Vector2();

            // Converts the pixel region to UVs, flipping y so that region y measures down from the
            // texture's top edge. For example, a 256 by 256 atlas with region (64, 0, 64, 32)
            // gives uvMin (0.25, 0.875) and uvMax (0.5, 1).
            if (_textureAtlas != null)
            {
                uvMin.x = _sourceRegion.xMin / _textureAtlas.width;
                uvMin.y = 1f - _sourceRegion.yMax / _textureAtlas.height;
                uvMax.x = _sourceRegion.xMax / _textureAtlas.width;
                uvMax.y = 1f - _sourceRegion.yMin / _textureAtlas.height;
            }

            // Vertex colours are always white; tinting comes from the material colour.
            RebuildQuadMesh(uvMin, uvMax, new Color(1, 1, 1));
        }


        private void RebuildQuadMesh(Vector2 uvMin, Vector2 uvMax, Color color)
        {
            List<Color> vertColors = new List<Color>(4); //0 - 1 bottomLeft, bottomRight
            List<Vector3> verts = new List<Vector3>(4); //2 - 3 topLeft, topRight
            List<Vector2> uvs = new List<Vector2>(4);
            List<int> tris = new List<int>(6);

            // uv
            Vector2 cur;
            // Vertices 0 to 3 get (uvMin.x, uvMax.y), (uvMax.x, uvMax.y), (uvMax.x, uvMin.y) and
            // (uvMin.x, uvMin.y), so the quad's y = 0 edge shows the region's top row.
            cur.x = uvMin.x;
            cur.y = uvMax.y;
            uvs.Add(cur);
            //bottom right
            cur.x = uvMax.x;
            uvs.Add(cur);
            //top right
            cur.y = uvMin.y;
            uvs.Add(cur);
            //top left
            cur.x = uvMin.x;
            uvs.Add(cur);


            // geometry and triangles
            int vertexIndex = verts.Count;
            // vertexIndex is 0 because verts starts empty, so the triangles 0-1-2 and 0-2-3 below
            // cover the four vertices.
            Vector3 curVert = new Vector3();

            // bottom left vert
            verts.Add(curVert);
            // bottom right
            curVert.x += 1;
            verts.Add(curVert);
            // top right
            curVert.y -= 1;
            verts.Add(curVert);
            // top left
            curVert.x -= 1;
            verts.Add(curVert);

            // add vert colors
            vertColors.Add(color);
            vertColors.Add(color);
            vertColors.Add(color);
            vertColors.Add(color);

            // create the normalized quad (coordinates from 0 to 1) - with correct tiling and offset
            tris.Add(vertexIndex);
            tris.Add(vertexIndex + 1);
            tris.Add(vertexIndex + 2);
            tris.Add(vertexIndex);
            tris.Add(vertexIndex + 2);
            tris.Add(vertexIndex + 3);

            // set the actual mesh
            _quadMesh.Clear();
            _quadMesh.vertices = verts.ToArray();
            _quadMesh.colors = vertColors.ToArray();
            _quadMesh.uv = uvs.ToArray();
            _quadMesh.triangles = tris.ToArray();
            _quadMesh.RecalculateBounds();
        }

        /// <summary>
        /// Copies layout, depth, colour, visibility, pickability and texture. SourceRegion,
        /// Saturation, IgnoreAlpha, Flip and effects are not copied, so the clone's region widens
        /// to the full texture on first draw. Setting Parent adds the clone as a sibling under the
        /// same parent.
        /// </summary>
        public object Clone()
        {
            var clone = new GuiSprite(Name);

            clone.X = X;
            clone.Y = Y;
            clone.ZDepth = ZDepth;
            clone.Width = Width;
            clone.Height = Height;
            clone.HAnchor = HAnchor;
            clone.HOrigin = HOrigin;
            clone.VAnchor = VAnchor;
            clone.VOrigin = VOrigin;
            clone.Color = Color;
            clone.Visible = Visible;
            clone.Pickable = Pickable;

            clone.TextureAtlas = TextureAtlas;
            clone.Parent = Parent;

            return clone;
        }

        protected override void DestroyResouces(ResourceManager resources)
        {
            // The mesh object is kept and only emptied, which stops Draw from submitting it.
            Object.DestroyImmediate(_material);
            _material = null;
            _quadMesh.Clear();
        }
    }
}

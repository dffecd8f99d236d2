/*
 * Wraps a RenderTexture into which text meshes and textures are drawn between Begin and End.
 * Create must run first. It also records an aspect correction that DrawText applies to position
 * and scale, while DrawTexture works in pixels of the target. Clear, Release and IsCreated manage
 * the texture's contents and its GPU resource.
 */
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class DynamicTexture
    {

        public void Create(string name, int width, int height, int depth, RenderTextureFormat format)
        {
            // The shorter axis gets a ratio above 1: for example, 1024x512 gives _ratio.y = 2,
            // 512x1024 gives _ratio.x = 2, and square targets keep (1, 1).
            if (width != height)
            {
                if (width > height)
                {
                    _ratio.y = width / (float)height;
                }
                else
                {
                    _ratio.x = height / (float)width;
                }
            }
            _texture = new RenderTexture(width, height, depth, format);
            _texture.name = name;
        }

        /// <summary>
        /// Height of the mesh built by the most recent DrawText call.
        /// </summary>
        public float LastHeight
        {
            get { return _glyph.Mesh.bounds.size.y; }
        }

        public Texture Texture
        {

            get { return _texture; }
        }

        public void Begin()
        {
            // Begin pushes the matrix that End pops, so the two must be paired; draws and clears
            // in between go to this texture.
            GL.PushMatrix();
            Graphics.SetRenderTarget(_texture);
        }


        public void End()
        {
            GL.PopMatrix();
        }

        private const float MAGIC_NUMBER = 0.235f;
        private Vector2 _ratio = Vector2.one;
        private Vector3 _pos = Vector3.zero;
        private Vector3 _scale = Vector3.one;
        private Quaternion _rot = Quaternion.identity;
        private Rect _rect;
        private GlyphMesh _glyph = new GlyphMesh();
        private RenderTexture _texture;

        public void DrawText(Vector2 pos, string text, CCFont font, Material material, float scale)
        {
            // Uses normalized 0..1 coordinates; y is flipped so pos.y counts from the top, scaled
            // by the aspect ratio.
            GL.LoadOrtho();
            if (material.SetPass(0))
            {
                _glyph.Font = font;
                _glyph.Text = text;
                _pos.x = pos.x;
                _pos.y = 1f + MAGIC_NUMBER * scale - pos.y * _ratio.y;
                _scale.x = scale * _ratio.x;
                _scale.y = scale * _ratio.y;
                Graphics.DrawMeshNow(_glyph.Mesh, Matrix4x4.TRS(_pos, _rot, _scale));
            }
            else
            {
                LogMaterialSetPassFailed(material);
            }
        }

        public void DrawTexture(Vector2 pos, Texture tex, Material material = null)
        {
            // Pixel coordinates with the origin at the top left; pos is a fraction of the target
            // size, and the texture is drawn at its own pixel size.
            GL.LoadPixelMatrix(0, _texture.width, _texture.height, 0);
            if (material == null || material.SetPass(0))
            {
                _rect.x = pos.x * _texture.width;
                _rect.y = pos.y * _texture.height;
                _rect.width = tex.width;
                _rect.height = tex.height;
                Graphics.DrawTexture(_rect, tex);
            }
            else
            {
                LogMaterialSetPassFailed(material);
            }
        }

        private void LogMaterialSetPassFailed(Material material)
        {
            Debug.LogWarning(string.Format("could not set pass on material: {0}", material.name));
        }

        public void Clear()
        {
            Clear(Color.clear);
        }

        public void Clear(Color c)
        {
            GL.Clear(true, true, c);
        }

        public void Release()
        {
            if (_texture != null)
            {
                _texture.Release();
            }
        }

        public bool IsCreated()
        {
            return _texture != null && _texture.IsCreated();
        }

    }
}

// Stand-in for the Unity engine: RenderTexture (size, format and created state; holds no image) and RenderTextureFormat.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A texture counts as created after Create, after being made active or a Graphics target, or
    /// when GetTemporary hands it out, and Release clears that flag. Released temporaries stay in a
    /// static list until a request with the same size, depth and format reuses them.
    /// </summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _freeTemporaries = new List<RenderTexture>();
        private static RenderTexture _active;

        private bool _created;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = Math.Max(0, width);
            _height = Math.Max(0, height);
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool useMipMap { get; set; }

        /// <summary>The current render target; setting a texture makes it created.</summary>
        public static RenderTexture active
        {
            get { return _active; }
            set
            {
                _active = value;
                if (value != null)
                {
                    value.MarkCreated();
                }
            }
        }

        /// <summary>A pooled texture matching the request (reused after ReleaseTemporary).</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default)
        {
            for (int i = 0; i < _freeTemporaries.Count; i++)
            {
                RenderTexture candidate = _freeTemporaries[i];
                if (candidate == null)
                {
                    _freeTemporaries.RemoveAt(i);
                    i--;
                    continue;
                }
                if (candidate.width == width && candidate.height == height
                    && candidate.depth == depthBuffer && candidate.format == format)
                {
                    _freeTemporaries.RemoveAt(i);
                    candidate.MarkCreated();
                    return candidate;
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.MarkCreated();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_freeTemporaries.Contains(temp))
            {
                _freeTemporaries.Add(temp);
            }
        }

        public bool Create()
        {
            _created = true;
            return true;
        }

        public bool IsCreated()
        {
            return _created;
        }

        public void Release()
        {
            _created = false;
        }

        /// <summary>Zero while the texture is not created (Release loses it, as on the GPU).</summary>
        public override IntPtr GetNativeTexturePtr()
        {
            return _created ? base.GetNativeTexturePtr() : IntPtr.Zero;
        }

        internal void MarkCreated()
        {
            _created = true;
        }
    }
}

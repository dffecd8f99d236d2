// Stand-in for the Unity engine: Texture base (size and sampling settings, no GPU side), TextureWrapMode, FilterMode.
using System;
using System.Threading;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        private static int _nextNativeId;
        private readonly int _nativeId;

        protected int _width;
        protected int _height;

        protected Texture()
        {
            _nativeId = Interlocked.Increment(ref _nextNativeId);
        }

        public int width
        {
            get { return _width; }
        }

        public int height
        {
            get { return _height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public int anisoLevel { get; set; } = 1;

        /// <summary>A stable non-zero id standing for the native texture.</summary>
        public virtual IntPtr GetNativeTexturePtr()
        {
            return new IntPtr(_nativeId);
        }
    }
}

// Stand-in for the Unity engine: Texture2D with real pixel storage (no GPU upload) and TextureFormat.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12
    }

    public class Texture2D : Texture
    {
        // Row by row from the bottom-left corner, as Unity's pixel arrays.
        private Color[] _pixels;
        private readonly TextureFormat _format;
        private readonly int _mipmapCount;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>A blank (transparent black) texture of the given size.</summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            _width = Math.Max(0, width);
            _height = Math.Max(0, height);
            _format = format;
            _mipmapCount = mipmap ? MipCount(_width, _height) : 1;
            // Pixels are kept as full-precision Color whatever the format, so a value reads back
            // exactly as written. Unity stores them in the texture's format, so RGBA32 rounds each
            // channel to steps of 1/255 and RGB24 reads alpha back as 1.
            _pixels = new Color[_width * _height];
        }

        public TextureFormat format
        {
            get { return _format; }
        }

        public int mipmapCount
        {
            get { return _mipmapCount; }
        }

        /// <summary>Outside the texture the coordinate is clamped or repeated according to wrapMode.</summary>
        public Color GetPixel(int x, int y)
        {
            if (_pixels.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return _pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (_pixels.Length == 0)
            {
                return;
            }
            _pixels[Index(x, y)] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (!BlockInside(x, y, blockWidth, blockHeight))
            {
                Debug.LogError("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + _width
                    + " or " + y + " + " + blockHeight + " > " + _height + ")");
                return new Color[0];
            }
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(_pixels, (y + row) * _width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, _width, _height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException("colors");
            }
            if (!BlockInside(x, y, blockWidth, blockHeight))
            {
                Debug.LogError("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + _width
                    + " or " + y + " + " + blockHeight + " > " + _height + ")");
                return;
            }
            if (colors.Length < blockWidth * blockHeight)
            {
                Debug.LogError("SetPixels called with invalid number of pixels in the array");
                return;
            }
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(colors, row * blockWidth, _pixels, (y + row) * _width + x, blockWidth);
            }
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[_pixels.Length];
            for (int i = 0; i < _pixels.Length; i++)
            {
                result[i] = _pixels[i];
            }
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null)
            {
                throw new ArgumentNullException("colors");
            }
            if (colors.Length < _pixels.Length)
            {
                Debug.LogError("SetPixels32 called with invalid number of pixels in the array");
                return;
            }
            for (int i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = colors[i];
            }
        }

        /// <summary>Nothing to upload: the pixels are already what GetPixel reads.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        private bool BlockInside(int x, int y, int blockWidth, int blockHeight)
        {
            return x >= 0 && y >= 0 && blockWidth >= 0 && blockHeight >= 0
                && x + blockWidth <= _width && y + blockHeight <= _height;
        }

        private int Index(int x, int y)
        {
            return Wrap(y, _height) * _width + Wrap(x, _width);
        }

        private int Wrap(int value, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return value < 0 ? 0 : (value >= size ? size - 1 : value);
            }
            int m = value % size;
            return m < 0 ? m + size : m;
        }

        private static int MipCount(int width, int height)
        {
            int size = Math.Max(width, height);
            int count = 1;
            while (size > 1)
            {
                size >>= 1;
                count++;
            }
            return count;
        }
    }
}

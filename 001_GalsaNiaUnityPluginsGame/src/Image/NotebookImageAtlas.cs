/*
 * Composites several atlas entries into one target texture. Combine starts from a cleared pixel
 * buffer, alpha-blends each named entry at its untrimmed position in the given order, then writes
 * the buffer to the texture. Because GetEntries runs before any drawing, an unknown name throws
 * before the texture is touched.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Image
{
	public class NotebookImageAtlas : ImageAtlas
	{
		public NotebookImageAtlas(Texture2D atlas, byte[] metaData) 
			: base(atlas, metaData) { }

		public void Combine(Texture2D img, params string[] names)
		{
			// Cleared Color32 values are all zero, so the target starts fully transparent black.
			DummyTexture original = new DummyTexture(img, true);
			foreach(var entry in GetEntries(names))
			{
				original.DrawAlpha(getData(entry), entry);
			}
			original.Apply();
		}

		/// <summary>
		/// Holds a CPU copy of a texture's pixels; changes reach the texture only through Apply.
		/// </summary>
		public class DummyTexture
		{
			private Texture2D _tex;
			private int _width, _height;
			private Color32[] _pixels;

			public DummyTexture(Texture2D tex, bool clear = false)
			{
				_tex = tex;
				_width = tex.width;
				_height = tex.height;
				if(clear)
				{
					Clear();
				} else
				{
					_pixels = tex.GetPixels32();
				}
			}

			public void Clear()
			{
				_pixels = new Color32[_width * _height];
			}

			public void Apply()
			{
				_tex.SetPixels32(_pixels);
				_tex.Apply();
			}

			/// <summary>
			/// Offsets match unpackTexture, so the target should be the entry's untrimmed size.
			/// Source rows run bottom-up like the buffer; fully transparent pixels are skipped and
			/// others blend as b * (1 - a) + c * a, so alpha 0.5 lands halfway between the two
			/// colours.
			/// </summary>
			internal void DrawAlpha(Color[] data, Entry entry)
			{
				int x = entry.trimmedLeft;
				int y = _height - (int)entry.sourceRect.height - entry.trimmedTop;
				int w = (int)entry.sourceRect.width;
				int h = (int)entry.sourceRect.height;

				int k = 0;
				for (int j = 0; j < h; j++)
				{
					int i = x + y * _width + j * _width;
					for(int n = 0; n < w; n++)
					{
						Color c = data[k];
						if(c.a != 0)
						{
							Color b = _pixels[i];
							_pixels[i] = b * (1 - c.a) + c * c.a;
						}
						k++;
						i++;
					}
				}
			}
		}
	}
}

/*
 * Draws a text label that can embed atlas images inline with its glyphs. The label registers
 * itself as its glyph mesh's special-chunk provider, so the mesh asks GetSpecialChunk for a
 * chunk's width and later calls CreateSpecialChunk to place a child sprite for it. Created sprites
 * are kept in a list so ClearChunks, the ZDepth setter and Destroy can reach them. Both Factory
 * and ImageAtlas must be set before layout for images to appear.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Image;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class ImageLabel : Label, GlyphMesh.ISpecialChunkProvider
	{
		private GuiElementFactory _factory;
		public GuiElementFactory Factory
		{
			get { return _factory; }
			set
			{
				if (_factory != value)
				{
					_factory = value;
				}
			}
		}
		private ImageAtlas _imageAtlas;
		public ImageAtlas ImageAtlas
		{
			get { return _imageAtlas; }
			set
			{
				if (_imageAtlas != value)
				{
					_imageAtlas = value;
				}
			}
		}
		public ImageLabel(string name)
			: base(name)
		{
			this._glyphMesh.SpecialChunkProvider = this;
		}

		/// <summary>
		/// Width is given in unscaled units: a 32 pixel wide entry at Scale 2 gives 16. An unknown
		/// id, detected by GetEntry returning the default struct, keeps the id and leaves Width at
		/// its default.
		/// </summary>
		public GlyphMesh.SpecialChunk GetSpecialChunk(string id)
		{
			GlyphMesh.SpecialChunk chunk = new GlyphMesh.SpecialChunk();
			ImageAtlas.Entry entry = _imageAtlas.GetEntry(id);
			if (!entry.Equals(default(ImageAtlas.Entry)))
			{
				chunk.Id = entry.name;
				chunk.Width = entry.sourceRect.width * (1 / this.Scale);
			}
			else
			{
				chunk.Id = id;
			}
			return chunk;
		}

		/// <summary>
		/// Sprites created for image chunks, kept until ClearChunks or Destroy.
		/// </summary>
		List<GuiSprite> _sprites = new List<GuiSprite>();
		/// <summary>
		/// Returns the horizontal advance in unscaled units, or 0 when no sprite could be made. DY
		/// centres the image vertically in the line: LineHeight 20, image height 24 and Scale 2
		/// give an unscaled height of 12 and DY = 4.
		/// </summary>
		public float CreateSpecialChunk(Vector2 pos, GlyphMesh.SpecialChunk chunk)
		{
			if (_factory != null && _imageAtlas != null
				&& _imageAtlas.GetIndex(chunk.Id) >= 0
				)
			{
				Rect r = _imageAtlas.GetSourceRect(chunk.Id);
				float DY = 0.5f * (LineHeight - r.height * (1f / Scale));
				GuiSprite sprite = _factory.Create<GuiSprite>(Name + '/' + chunk.Id, this);
				sprite.X = Mathf.RoundToInt(pos.x * Scale);
				sprite.Y = Mathf.RoundToInt((pos.y + DY) * Scale);
				sprite.HAnchor = HorizontalAlignment.Center;
				sprite.VAnchor = VerticalAlignment.Center;
				sprite.VOrigin = VerticalAlignment.Center;
				sprite.HOrigin = HorizontalAlignment.Center;
				sprite.ZDepth = this.ZDepth;
				sprite.TextureAtlas = _imageAtlas.Atlas;
				sprite.SourceRegion = r;
				sprite.Width = (int)r.width;
				sprite.Height = (int)r.height;
				_sprites.Add(sprite);
				return r.width * (1f / Scale);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Sprites are only released and the list emptied when a factory is set.
		/// </summary>
		public void ClearChunks()
		{
			if (_factory != null)
			{
				foreach (var sprite in _sprites)
				{
					_factory.Destroy(sprite, false);
				}
				_sprites.Clear();
			}
		}

		/// <summary>
		/// Keeps inline images on the same depth as the label text.
		/// </summary>
		public override int ZDepth
		{
			set
			{
				base.ZDepth = value;
				foreach (var sprite in _sprites)
				{
					sprite.ZDepth = value;
				}
			}
		}

		public override void Destroy(ResourceManager resources)
		{
			foreach (var sprite in _sprites)
			{
				sprite.Destroy(resources);
			}
			base.Destroy(resources);
		}
	}
}

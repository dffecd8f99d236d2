namespace GalsaNia.UnityPlugins.Game.GUI
{
    using UnityEngine;

    using GalsaNia.UnityPlugins.Game.Image;
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;

    using System.Collections.Generic;

    /// <summary>
    /// Glyph chunk provider. This is a common used GlyphMesh.ISpecialChunkProvider
    /// implementation. It places a single image sprite for each special chunk
    /// of the GlyphMesh, i.e. to show input icons inline with the text.
    /// </summary>
    public class GlyphChunkProvider : GlyphMesh.ISpecialChunkProvider
    {
        private ImageAtlas _imageAtlas;  // Container
        private GuiElementFactory _factory;
        private Label _owner;
        private List<GuiSprite> _sprites;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalsaNia.UnityPlugins.Game.GUI.GlyphChunkProvider"/> class.
        /// </summary>
        /// <param name="factory">Factory.</param>
        /// <param name="atlas">Atlas.</param>
        /// <param name="owner">Owner.</param>
        public GlyphChunkProvider(GuiElementFactory factory, ImageAtlas atlas, Label owner)
        {
            _factory = factory;
            _imageAtlas = atlas;
            _owner = owner;
            _sprites = new List<GuiSprite>();
        }

        /// <summary>
        /// Gets the special chunk.
        /// </summary>
        /// <returns>The special chunk.</returns>
        /// <param name="id">Identifier.</param>
        public GlyphMesh.SpecialChunk GetSpecialChunk(string id)
        {
            GlyphMesh.SpecialChunk chunk = new GlyphMesh.SpecialChunk();

            ImageAtlas.Entry entry = _imageAtlas.GetEntry(id);

            // A default entry means the id was not found. The chunk then keeps zero width, and
            // CreateSpecialChunk logs a failure.
            if (!entry.Equals(default(ImageAtlas.Entry)))
            {
                chunk.Id = entry.name;
                // Divided by the label scale because glyph layout runs in unscaled font units. For
                // example, 32 px at scale 2 gives 16.
                chunk.Width = entry.sourceRect.width * (1f / _owner.Scale);
            }
            else
            {
                // Keep the requested id if no atlas entry exists.
                chunk.Id = id;
            }

            return chunk;
        }

        /// <summary>
        /// Creates the special chunk by the given chunk (comes from GetSpecialChunk()).
        /// </summary>
        /// <returns>The width of the special char sprite</returns>
        /// <param name="pos">Position.</param>
        /// <param name="chunk">Chunk.</param>
        public float CreateSpecialChunk(Vector2 pos, GlyphMesh.SpecialChunk chunk)
        {
            if (_factory != null && _imageAtlas != null && _imageAtlas.GetIndex(chunk.Id) >= 0)
            {
                Debug.Log("[CHUNK] created specia chunk for " + chunk.Id);

                // Get input texture from resource manager
                Texture texture = _factory.Application.ResourceManager.GetInputIcon(chunk.Id);

                // Get width and height of invidual texture
                var textureRect = new Rect(0, 0, texture.width, texture.height);

                // Align center vertically (only place the chunk in the middle of a line with its local position)
                // Note that scale shifts the sprite down and is therefore mapped out by multiplying with the
                // inverse of the scale.
                float yCenter = 0.5f * (_owner.LineHeight - textureRect.height * (1f / _owner.Scale));

                // Create a gui sprite localized to the given element (x-position, y-position)
                // Note that x and y get a positive correction value so the image
                // appears to be inline with the glyph text mesh
                GuiSprite sprite = _factory.Create<GuiSprite>(_owner.Name + "/" + chunk.Id, _owner);
                sprite.X = Mathf.RoundToInt((pos.x + 0.1f) * _owner.Scale);
                sprite.Y = Mathf.RoundToInt((pos.y + yCenter + 0.15f) * _owner.Scale);
                sprite.Alpha = _owner.Alpha;
                sprite.ZDepth = _owner.ZDepth;
                sprite.TextureAtlas = texture;
                // Keeps the aspect ratio at FontSize height. For example, a 64x32 texture at
                // FontSize 16 becomes 32 wide.
                sprite.Width = (int)(textureRect.width * (_owner.FontSize / textureRect.height));
                sprite.Height = _owner.FontSize;  // Small letters for replacing text mesh is fitting best
                sprite.Clickable = false;
                sprite.Pickable = false;
                sprite.Visible = _owner.Visible;

                // Add index to list
                _sprites.Add(sprite);

                // Return scaled width of the sprite (ratio factor 0.1 to scaled width for gap)
                return (sprite.Width * 1.1f * (1f / _owner.Scale));
            }

            Debug.Log("[CHUNK] Unable to create special chunk for " + chunk.Id);
            Debug.Log(StackTraceUtility.ExtractStackTrace());
            return 0f;
        }

        /// <summary>
        /// Clears the chunks.
        /// </summary>
        public void ClearChunks()
        {
            if (_factory != null)
            {
                foreach (GuiSprite sprite in _sprites)
                {
                    // Without a factory the sprites are neither destroyed nor removed from the
                    // list.
                    _factory.Destroy(sprite, false);
                }

                _sprites.Clear();
            }
        }
    }
}

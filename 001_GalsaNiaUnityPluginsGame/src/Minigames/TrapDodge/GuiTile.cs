/*
 * Draws one trap-dodge board tile. Its size and texture come from shared settings. Setting
 * SharedSettings or TileType looks up the state texture whose Name matches the tile type's enum
 * name, and new settings also resize the tile.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    public class GuiTile : GuiSprite
    {
        private TrapDodgeSettings _sharedSettings;
        private TileType _type;

        public GuiTile(string name)
            : base(name)
        {
        }

        public TrapDodgeSettings SharedSettings
        {
            get
            {
                return _sharedSettings;
            }
            set
            {
                _sharedSettings = value;
                UpdateSharedSettings();
            }
        }

        public void UpdateSharedSettings()
        {
            // With null settings, nothing is changed.
            if (SharedSettings != null)
            {
                UpdateStateVisualization();
                Width = SharedSettings.TileWidth;
                Height = SharedSettings.TileHeight;
            }
        }

        private void UpdateStateVisualization()
        {
            string sStateName = _type.ToString();
            // Picks the first state whose Name equals the type's enum name; if none matches, the
            // current texture stays.
            TrapDodgeSettings.TileState sState = SharedSettings.StateTextures.Where(newPat => newPat.Name == sStateName).FirstOrDefault();
            if(sState != null)
            {
                TextureAtlas = sState.Texture;
            }
        }

        public TileType TileType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                // SharedSettings must be set first, because the lookup reads it without a null
                // check.
                UpdateStateVisualization();
            }
        }
    }
}

/*
 * Declares a tile properties type that adds nothing beyond sprite properties.
 */
namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class GuiTileProperties : GuiSpriteProperties
    {
        public GuiTileProperties()
        {
        }
    }
}

/*
 * Default text material, font and font size for sequence text, kept as an asset.
 */
using UnityEngine;
using DrateVik.TextBox;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalSequenceSettings : ScriptableObject
    {
        public Material DefaultTextMaterial;
        public CCFont   DefaultTextFont;
        public int FontSize = 24;
    }
}

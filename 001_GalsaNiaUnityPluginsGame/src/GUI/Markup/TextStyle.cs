/*
 * Holds a named set of text settings that ApplyStyle copies onto a label. The field defaults apply
 * whenever no style is found.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Markup
{
    /// <summary>
    /// Marked serializable, so Unity can store these public fields as asset or inspector data.
    /// </summary>
    [Serializable]
    public class TextStyle
    {
        public string Name = "UnnamedStyle";
        public string FontName = "Undefined";
        public int FontSize = 10;
        public int LineSpacing = 15;
        public Color FontColor = UnityEngine.Color.white;
        public Color GradientColor = UnityEngine.Color.white;
    }
}

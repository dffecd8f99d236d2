namespace GalsaNia.UnityPlugins.Game.GUI
{
    using System;

    using DrateVik.TextBox;

    using UnityEngine;

    /// <summary>
    /// A font description, consisting of the material, the text font
    /// and the spacing between glyphs.
    /// </summary>
    [Serializable]
    public class GuiFont
    {
        /// <summary>
        /// Serializable public fields so the font can be set up in the Unity inspector.
        /// </summary>
        public Material Material;

        public CCFont TextFont;

        public float TextSpacing;

        /// <summary>
        /// Placeholder name until one is assigned.
        /// </summary>
        public string Name = "Undefined";

        public GuiFont()
        {
        }
    }
}

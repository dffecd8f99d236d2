/*
 * Menu appearance settings kept as an asset. They cover the material and font for default and
 * label text, main and sub font sizes, spacing, borders and kerning. They also hold the color
 * arrays, the sub button textures and the parameters for an optional ingame background blur.
 */
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalMenuSettings : ScriptableObject
    {
        public Material     DefaultTextMaterial;
        public CCFont       DefaultTextFont;
        public int          MainFontSize        = 26;
        public int          MainLineSpacing     = 30;
        public int          SubFontSize         = 20;
        public int          SubHBorder          = 20;
        public int          SubVBorder          = 5;

        public Material     LabelTextMaterial;
        public CCFont       LabelTextFont;

        public float        MainKerningOffset;
        public float        SubKerningOffset;
                            
        /// <summary>
        /// Both arrays start with four entries, each a default transparent black Color, until the
        /// asset assigns values.
        /// </summary>
        public Color[]      Colors              = new Color[4];
        public Color[]      BorderColors        = new Color[4];
                            
        public Texture      SubButtonLeft;
        public Texture      SubButtonRight;

        public bool         IngameBackgroundBlur;

        public int          IngameBackgroundBlurIterations  = 2;
        public float        IngameBackgroundBlurSpread      = 0.05f;
    }
}

/*
 * Notebook appearance settings kept as an asset: headline and paragraph fonts with their
 * materials, default and hover colors for labels and page labels, an ambient light color, and the
 * page render texture depth and format.
 */
using DrateVik.TextBox;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
	using UnityEngine;

    public class GlobalNotebookSettings : ScriptableObject
    {
        public CCFont HeadlineFont;
        public Material HeadlineMaterial;

        public CCFont ParagraphFont;
        public Material ParagraphMaterial;

        public Color LabelDefaultColor      = Color.white;
        public Color LabelHoverColor        = Color.green;

        public Color PageLabelDefaultColor  = Color.black;
        public Color PageLabelHoverColor    = Color.blue;

        public Color AmbientLight;

        /// <summary>
        /// Unity calls Reset when the asset is created or reset in the editor; it copies the
        /// scene's current ambient light as the default.
        /// </summary>
        private void Reset()
        {
            AmbientLight = RenderSettings.ambientLight;
        }

        public int PageTextureDepth         = 32;
        public RenderTextureFormat PageTextureFormat = RenderTextureFormat.Default;
    }
}

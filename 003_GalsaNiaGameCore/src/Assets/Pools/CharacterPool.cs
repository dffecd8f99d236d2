/*
 * Builds Character assets, each with the speech colour its element names; the two delegates go to
 * the visualised base pool.
 */
using System;
using System.Globalization;
using System.Xml;
using GalsaNia.Game.Core.Application;
using Pixelpracht.Drawing;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's characters: &lt;asset id="char_hero" logic="sc_hero" speechcolor="1 0.8 0.2"/&gt;,
    /// the colour as red, green, blue and optional alpha from 0 to 1 (white when left out).
    /// </summary>
    public class CharacterPool : VisualisedAssetPool<Character>
    {
        public CharacterPool(string name, Func<XmlNode, Visualisation> createVisualisation,
                             Action<Visualisation, XmlElement> serializeVisualisation)
            : base(name, createVisualisation, serializeVisualisation)
        {
        }

        protected override Character CreateAsset(XmlElement element)
        {
            Character character = new Character();
            // Spaces and commas both separate, so "1, 0.8, 0.2" and "1 0.8 0.2" each give three
            // parts; a missing attribute reads as empty and gives none.
            string[] parts = element.GetAttribute("speechcolor").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Color color = new Color();
            // Each missing part defaults to 1: "1 0.8 0.2" gives red 1, green 0.8, blue 0.2, alpha
            // 1; the invariant culture keeps the dot as the decimal point in every locale.
            color.Red = parts.Length > 0 ? double.Parse(parts[0], CultureInfo.InvariantCulture) : 1;
            color.Green = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
            color.Blue = parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 1;
            color.Alpha = parts.Length > 3 ? double.Parse(parts[3], CultureInfo.InvariantCulture) : 1;
            character.SpeechColor = color;
            return character;
        }
    }
}

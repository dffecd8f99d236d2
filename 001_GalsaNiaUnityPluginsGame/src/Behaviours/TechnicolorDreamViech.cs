/*
 * Each frame reads tint properties from the owning asset's logic and applies them as "_Tint" on
 * every child SkinnedMeshRenderer. The colour comes from fur_colour_r/g/b on a 0–255 scale, or is
 * plain white when "white" is true. The logic is fetched once Owner is set and then cached. The
 * old* fields make material writes happen only when a value changes.
 */
using GalsaNia.Game.Core.Assets;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class TechnicolorDreamViech : CharacterBehaviour
    {
        Color color;
        Color oldColor;

        bool ignoreTintBeWhite;
        bool oldIgnoreTintBeWhite;

        AssetLogic logic;
        
        public void Awake()
        {
            // The flag starts unchanged. color and oldColor both begin as all-zero Color, and a
            // colour read from properties has alpha 1, so the first read always counts as a
            // change.
            oldIgnoreTintBeWhite = ignoreTintBeWhite;
        }

        public void Update()
        {
            if (Owner == null) return;

            if(logic == null)
            {
                if (Owner == null)
                    return;

                // Fetched once, so a later change of Owner's asset is not picked up.
                logic = ((Asset)Owner.Asset).GetLogic();
            }
            
            if (logic.HasProperty("white"))
            {
                // The property must hold a boxed bool, and the colour channels must hold boxed
                // floats, because unboxing needs the exact type.
                ignoreTintBeWhite = (bool)logic.GetProperty("white");
            }

            // Apply colour
            if (logic.HasProperty("fur_colour_r") && logic.HasProperty("fur_colour_g") && logic.HasProperty("fur_colour_b"))
            {
                // Channels 255, 128, 0 give (1, 0.502, 0).
                float r = (float)logic.GetProperty("fur_colour_r") / 255;
                float g = (float)logic.GetProperty("fur_colour_g") / 255;
                float b = (float)logic.GetProperty("fur_colour_b") / 255;
                color = new Color(r, g, b);
                if (color != oldColor)
                {
                    Debug.Log ("new critter color " + color);
                }
            }

            // Materials are only touched on a change, and the tint goes to each renderer's own
            // material instance, so other users of the shared material keep their colour.
            if (color != oldColor || ignoreTintBeWhite != oldIgnoreTintBeWhite)
            {
                Color finalTint = ignoreTintBeWhite ? Color.white : color;

                foreach (SkinnedMeshRenderer smesh in GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    smesh.material.SetColor("_Tint", finalTint);
                }
                oldColor = color;
                oldIgnoreTintBeWhite = ignoreTintBeWhite;
            }
        }

        /// <summary>
        /// Hue in [0,1) is split into six sectors, and section chooses the channel order. At hue
        /// 0.5, section 3 with partialHue 0 gives (v(1-s), v, v), which is cyan. Hue 1 falls to the
        /// default case and gives red.
        /// </summary>
        Color HSVtoRGB(float hue, float saturation, float value)
        {
            int section = Mathf.FloorToInt(hue * 6);
            float partialHue = hue * 6 - section;

            float r = value * (1 - saturation),
                g = value * (1 - saturation * partialHue),
                b = value * (1 - saturation * (1 - partialHue));

            switch(section)
            {
                case 1:
                    return new Color(g, value, r);
                case 2:
                    return new Color(r, value, b);
                case 3:
                    return new Color(r, g, value);
                case 4:
                    return new Color(b, r, value);
                case 5:
                    return new Color(value, r, g);
                default:
                    return new Color(value, b, r);
            }
        }
    }
}

/*
 * Stores four button text colors; TextColors returns them in the order default, hover, selected,
 * disabled, and NotificationView assigns that array to its option buttons.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class NotificationSettings : ScriptableObject
    {
        public Color DefaultTextColor;
        public Color HoverTextColor;
        public Color SelectedTextColor;
        public Color DisabledTextColor;

        public Color[] TextColors { get { return new Color[] { this.DefaultTextColor, this.HoverTextColor, this.SelectedTextColor, this.DisabledTextColor }; } }
    }
}

/*
 * Asset with a default font size of 24, a float MaxWidth of 0.5 and a list of text styles.
 */
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class OnScreenTextSettings : ScriptableObject
    {
        public int DefaultFontSize = 24;
        public float MaxWidth = 0.5f;

        public List<TextStyle> Styles = new List<TextStyle>();
    }
}

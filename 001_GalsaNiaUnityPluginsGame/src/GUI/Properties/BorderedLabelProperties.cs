/*
 * Adds border color to label property editing. OnPull copies it from the target BorderedLabel
 * after the base pull, and OnPush writes it back after the base push.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class BorderedLabelProperties : LabelProperties
    {
        public Color BorderColor = Color.black;

        public BorderedLabel BorderedLabel
        {
            get { return Target as BorderedLabel; }
        }

        protected override void OnPull()
        {
            base.OnPull();
            BorderColor = BorderedLabel.BorderColor;
        }

        protected override void OnPush()
        {
            base.OnPush();
            BorderedLabel.BorderColor = BorderColor;
        }
    }
}

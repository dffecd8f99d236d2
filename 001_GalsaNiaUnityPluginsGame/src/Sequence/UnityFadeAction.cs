/*
 * Fades the GUI curtain to TargetColor, cast component by component to a Unity Color, over Time.
 * The action finishes when the curtain reports any result.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityFadeAction : GalsaNia.Game.Core.Assets.Sequence.Actions.FadeAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            Color color = new Color((float)TargetColor.Red, (float)TargetColor.Green, (float)TargetColor.Blue, (float)TargetColor.Alpha);
            _application.GuiSystem.Curtain.Fade(color, this.Time, delegate(GUI.Curtain.FadeActionResult result)
            {
                Done = true;
            });
        }

    }
}

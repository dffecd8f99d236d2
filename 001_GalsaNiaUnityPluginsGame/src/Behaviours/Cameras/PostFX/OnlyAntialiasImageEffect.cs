/*
 * Camera variant that applies only enabled, quality-supported effects whose exact runtime type is
 * AntiAlias, rendering source directly into destination with no temporary textures, and reports
 * interest only when such an effect is in the list.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX
{
    public class OnlyAntialiasImageEffect : ImageEffects
    {
        protected override void RenderEffects(
            RenderTexture source, RenderTexture destination, IEnumerable<ImageEffectImplementation> effects)
        {
            foreach (ImageEffectImplementation effect in effects) {
                // GetType equality leaves out subclasses of AntiAlias; if several effects match,
                // each renders from source and the last one's output is what remains.
                if (effect.Enabled && effect.IsSupported(this.qualityLevel) && effect.GetType() == typeof(AntiAlias)) {
                    effect.OnRenderImage(source, destination, this.qualityLevel, this.camera);
                }
            }
        }

        internal override bool IsInterestedInEffects(IEnumerable<ImageEffectImplementation> effects)
        {
            foreach (ImageEffectImplementation effect in effects) {
                if (effect.Enabled && effect.IsSupported(this.qualityLevel) && effect.GetType() == typeof(AntiAlias)) {
                    return true;
                }
            }
            return false;
        }
    }
}

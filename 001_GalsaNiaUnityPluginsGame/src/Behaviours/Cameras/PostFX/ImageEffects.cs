/*
 * Runs a camera's post-processing chain: in Unity's OnRenderImage callback it asks the
 * EffectManager given through SetComponent for its effects and applies each enabled one that
 * supports the current quality level, handing the image from one temporary render texture to the
 * next. SetComponent registers this camera with the manager and OnDestroy deregisters it. Without
 * a manager the image is copied through unchanged and a warning is logged. Subclasses can replace
 * the chain and report which effects they want through IsInterestedInEffects.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;
 
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX
{
    [AddComponentMenu("GalsaNia/Camera/ImageEffects")]
    [RequireComponent(typeof(Camera))]
    public class ImageEffects : RenderBehaviour, IApplicationComponentBehaviour<EffectManager>
    {
        private EffectManager effectManager = null;
        protected QualityManager.QualityLevel qualityLevel;

        public override QualityManager.QualityLevel Quality
        {
            set
            {
                if (value != qualityLevel)
                {
                    qualityLevel = value;
                }
            }
        }

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (effectManager == null)
            {
                Debug.LogWarning("No effects manager");
                Graphics.Blit(source, destination);
                return;
            }
            IEnumerable<ImageEffectImplementation> effects = effectManager.RetrieveEffects();
            RenderEffects(source, destination, effects);
        }

        public void OnDestroy()
        {
            if (effectManager != null) effectManager.DeregisterTarget(this);
        }

        /// <summary>
        /// If no effect qualifies, the source is copied straight to the destination and no
        /// temporary texture is taken. Otherwise each qualifying effect reads the current texture
        /// and writes a new one with the source's size, depth and format, and the old one is
        /// released right after. With two effects the path is source to T0, T0 to T1, T1 to T2,
        /// then T2 to destination, and T0, T1 and T2 are released in turn.
        /// </summary>
        protected virtual void RenderEffects(RenderTexture source, RenderTexture destination, IEnumerable<ImageEffectImplementation> effects)
        {
            int effectEnabledCount = effects.Where(fx => fx.Enabled && fx.IsSupported(this.qualityLevel)).Count();
            if (effectEnabledCount == 0)
            {
                Graphics.Blit(source, destination);
                return;
            }
            RenderTexture temporaryRenderTexture = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
            Graphics.Blit(source, temporaryRenderTexture);

            // UpdateAnimation runs for every enabled effect, even one that the quality check below
            // then leaves out of rendering.
            foreach (ImageEffectImplementation effect in effects)
            {
                if (effect.Enabled)
                {
                    effect.UpdateAnimation();
                    if (effect.IsSupported(this.qualityLevel))
                    {
                        RenderTexture effectRenderTexture = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
                        effect.OnRenderImage(temporaryRenderTexture, effectRenderTexture, this.qualityLevel, this.camera);
                        RenderTexture previous = temporaryRenderTexture;
                        temporaryRenderTexture = effectRenderTexture;
                        RenderTexture.ReleaseTemporary(previous);
                    }
                }
            }
            Graphics.Blit(temporaryRenderTexture, destination);
            RenderTexture.ReleaseTemporary(temporaryRenderTexture);
        }

        public void SetComponent(EffectManager component)
        {
            this.effectManager = component;
            this.effectManager.RegisterTarget(this);
        }

        /// <summary>
        /// The base camera accepts any effect list; subclasses can narrow this.
        /// </summary>
        internal virtual bool IsInterestedInEffects(IEnumerable<ImageEffectImplementation> effectImplementations)
        {
            return true;
		}
	}
}

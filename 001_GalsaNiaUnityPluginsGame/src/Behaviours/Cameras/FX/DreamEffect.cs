/*
 * Image effect that blits the camera image through a distortion shader whose two strengths are
 * tweened over time. PlayAnimation records the current strengths as the start and the requested
 * ones as the target. The base class then drives UpdateFxParams with a blend factor.
 * FinalizeFxParams, or the next PlayAnimation, calls Clear to snap to the target, and Clear turns
 * the effect off when the final distortion is zero.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using AnimationFinishedCallback = GalsaNia.Game.Core.Assets.Sequence.Actions.GenerateImageEffectSequenceAction.AnimationFinishedCallback;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
    public class DreamEffect : ImageEffectImplementation {
        /// <summary>
        /// Shared by every DreamEffect instance and created once, on the first render that finds it
        /// missing.
        /// </summary>
        private static Material dreamMaterial;
        public Texture2D distortion;
        public float distortionFactor;
        public float falloffFactor;

        private DreamFXParameters _oldParameters;
        private DreamFXParameters _targetParameters;

        public DreamEffect()
            : base(true) {
            this.distortionFactor = 0.0f;
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination,
                                              QualityManager.QualityLevel quality, Camera camera) {
            if (!dreamMaterial) {
                dreamMaterial = new Material(Shader.Find("Hidden/KA/DreamEffect"));
            }

            dreamMaterial.SetTexture("_MainTex", source);
            dreamMaterial.SetTexture("_Distortion", this.distortion);
            // The inspector values are scaled down before they reach the shader: a
            // distortionFactor of 500 becomes 0.5 and a falloffFactor of 50 becomes 0.5.
            dreamMaterial.SetFloat("_DistortionFactor", distortionFactor / 1000);
            dreamMaterial.SetFloat("_FalloffFactor", falloffFactor / 100);
            UnityEngine.Graphics.Blit(source, destination, dreamMaterial);
        }

        protected override void UpdateFxParams(float t) {
            base.UpdateFxParams(t);
            // Mathf.Lerp clamps t to 0..1, so with an old distortion of 0, a target of 400 and t
            // of 0.25 the field becomes 100.
            this.distortionFactor = Mathf.Lerp(_oldParameters.Distortion, _targetParameters.Distortion, t);
            this.falloffFactor = Mathf.Lerp(_oldParameters.Falloff, _targetParameters.Falloff, t);
        }

        protected override void FinalizeFxParams() {
            this.Clear();
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration,
                                              AnimationFinishedCallback callback) {
            base.PlayAnimation(effectParameters, tweenDuration, callback);
            // Finishes any tween still running by jumping to its target, so the new tween starts
            // from where the previous one was headed.
            this.Clear();
            var fxParams = effectParameters as DreamFXParameters;

            if (fxParams == null) {
                return;
            }

            this._isEnabled = true;
            DreamEffectTexture tex = fxParams.Texture;

            // Only the Vortex choice loads a texture; any other value keeps whatever distortion
            // texture was already set.
            if (tex == DreamEffectTexture.Vortex) {
                this.distortion = Resources.Load<Texture2D>("Textures/normal_waves");
            }

            this._oldParameters = new DreamFXParameters();
            this._oldParameters.Distortion = this.distortionFactor;
            this._oldParameters.Falloff = this.falloffFactor;
            this._targetParameters = new DreamFXParameters();
            this._targetParameters.Distortion = fxParams.Distortion;
            this._targetParameters.Falloff = fxParams.Falloff;
        }

        public void Clear() {
            if (this._oldParameters != null && this._targetParameters != null) {
                this.distortionFactor = this._targetParameters.Distortion;
                this.falloffFactor = this._targetParameters.Falloff;
                this._oldParameters = null;
                this._targetParameters = null;
                // Exact comparison: only a target distortion of exactly 0 disables the effect.
                if (distortionFactor == 0.0f) {
                    this.Enabled = false;
                }
            }
        }
    }
}

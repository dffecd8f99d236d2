/*
 * Applies a depth-of-field blit whose focal distance, focal size and aperture can be tweened from
 * their current values to a new DepthOfFieldParameters set. PlayAnimation snapshots the current
 * field values as the start and stores the target. UpdateFxParams interpolates between the two.
 * Clear snaps to the target, drops both sets and turns the effect off when the final aperture is
 * 0. OnRenderImage passes whatever values the fields hold at that moment to the shader.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using AnimationFinishedCallback = GalsaNia.Game.Core.Assets.Sequence.Actions.GenerateImageEffectSequenceAction.AnimationFinishedCallback;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
    /// <summary>
    /// Depth of field tweened between parameter sets; an aperture of 0 at the end disables it.
    /// </summary>
    public class DepthOfFieldScatter : ImageEffectImplementation {
        /// <summary>
        /// Static, so one material serves every instance; it is created on the first render from
        /// the shader found by name.
        /// </summary>
        private static Material dofMaterial;
        public float focalLength;
        public float focalSize;
        public float aperture;

        private DepthOfFieldParameters _oldParameters;
        private DepthOfFieldParameters _targetParameters;

        public DepthOfFieldScatter()
            : base(false) {
            Requirement.Depth = true;
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination,
                                              QualityManager.QualityLevel quality, Camera camera) {
            if (!dofMaterial) {
                dofMaterial = new Material(Shader.Find("Hidden/KA/DepthOfFieldScatter"));
            }

            dofMaterial.SetTexture("_MainTex", source);
            // Focal length is sent as a fraction of the far clip distance: 10 with a farClipPlane
            // of 100 gives 0.1.
            dofMaterial.SetFloat("_FocalDistance", focalLength / camera.farClipPlane);
            dofMaterial.SetFloat("_FocalSize", focalSize);
            dofMaterial.SetFloat("_Aperture", aperture);
            UnityEngine.Graphics.Blit(source, destination, dofMaterial);
        }

        protected override void UpdateFxParams(float t) {
            base.UpdateFxParams(t);
            // Mathf.Lerp clamps t to 0..1, so a t outside that range still lands exactly on the
            // start or target set.
            this.focalLength = Mathf.Lerp(_oldParameters.FocalLength, _targetParameters.FocalLength, t);
            this.focalSize = Mathf.Lerp(_oldParameters.FocalSize, _targetParameters.FocalSize, t);
            this.aperture = Mathf.Lerp(_oldParameters.Aperture, _targetParameters.Aperture, t);
        }

        protected override void FinalizeFxParams() {
            this.Clear();
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration,
                                              AnimationFinishedCallback callback) {
            base.PlayAnimation(effectParameters, tweenDuration, callback);
            // Finishes any tween still pending by jumping to its target, so the new tween starts
            // where the previous one would have ended. If the parameters are not
            // DepthOfFieldParameters, the effect simply keeps those values.
            this.Clear();
            var fxParams = effectParameters as DepthOfFieldParameters;

            if (fxParams == null) {
                return;
            }

            this._isEnabled = true;
            this._oldParameters = new DepthOfFieldParameters();
            this._oldParameters.FocalLength = this.focalLength;
            this._oldParameters.FocalSize = this.focalSize;
            this._oldParameters.Aperture = this.aperture;
            this._targetParameters = fxParams;
            // A zero or negative duration applies the target at once.
            if (tweenDuration <= 0) {
                this.Clear();
            }
        }

        public void Clear() {
            // Does nothing unless a tween is pending, so a second call changes nothing.
            if (this._oldParameters != null && this._targetParameters != null) {
                this.focalLength = this._targetParameters.FocalLength;
                this.focalSize = this._targetParameters.FocalSize;
                this.aperture = this._targetParameters.Aperture;
                this._oldParameters = null;
                this._targetParameters = null;
                // Only an exact 0 disables the effect; an aperture of 0.001 leaves it on.
                if (aperture == 0.0f) {
                    this.Enabled = false;
                }
            }
        }
    }
}

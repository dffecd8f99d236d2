/*
 * Plays an animated depth-of-field effect during a sequence when the current quality level
 * supports it, and finishes when the effect manager reports the animation done. At an unsupported
 * quality level the action completes immediately without playing anything.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using GalsaNia.UnityPlugins.Game.Behaviours;
    using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
    using UnityEngine;

    public class UnityDepthOfFieldFXAction : DepthOfFieldFXAction, IUnityAction
    {
        private AbstractGameApplication _application;

        protected override void Start()
        {
            // The quality level is read only at start, so a later change does not affect this run.
            QualityManager.QualityLevel currentQuality = this._application.QualityManager.CurrentQuality;
            if (this._application.EffectManager.IsEffectSupportedByQuality<DepthOfFieldScatter>(currentQuality))
            {
                // AnimationFinished is passed as the completion callback and is the only place
                // Done is set on this branch.
                this._application.EffectManager.PlayEffectAnimation<DepthOfFieldScatter>(this._depthOfFieldEffectParameters, base.TweenDuration, this.AnimationFinished);
            }
            else
            {
                base.Done = true;
            }
        }

        public override void Skip()
        {
        }

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        private void AnimationFinished()
        {
            UnityEngine.Debug.Log("Depth of Field animation finished.");
            base.Done = true;
        }
    }
}

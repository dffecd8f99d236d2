/*
 * Plays the dream camera effect as a sequence action. It is marked done when the effect animation
 * finishes, or at once when the effect manager reports the effect unsupported.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets.Sequence.Actions;
	using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;

	public class UnityDreamFXAction : DreamFXAction, IUnityAction
	{
		private GalsaNia.UnityPlugins.Game.AbstractGameApplication _application;

		protected override void Start()
		{
			if (!_application.EffectManager.IsEffectSupported<DreamEffect>())
			{
				Done = true;
				return;
			}
			// Done stays false until AnimationFinished is called back.
			this._application.EffectManager.PlayEffectAnimation<DreamEffect>(this._dreamEffectParameters, base.TweenDuration, this.AnimationFinished);
		}

		public override void Skip()
		{
		}

		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._application = application;
		}

		private void AnimationFinished()
		{
			base.Done = true;
		}
	}
}

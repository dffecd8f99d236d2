/*
 * Shows a template text asset on the on-screen text view at the configured position and screen,
 * filled with the action's values. It removes the text again when the action completes, unless the
 * text is persistent, and also when the action is aborted.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets;
	using GalsaNia.Game.Core.Assets.Sequence.Actions;
	using GalsaNia.UnityPlugins.Game.View.InGame;

	public class UnityOnScreenTemplateText : OnScreenTemplateTextAction, IUnityAction
	{
		private OnScreenTextView _view;

		protected override void Complete()
		{
			if (!base.Persistent)
			{
				this._view.Remove(base.Text.ReferencedAsset.Id);
			}
			base.Complete();
		}

		public override void Abort()
		{
			base.Abort();
			// Abort removes the text even when Persistent is set.
			this._view.Remove(base.Text.ReferencedAsset.Id);
		}




		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._view = application.InGameViewManager.OnScreenTextView;
		}

		protected override void Start()
		{
			base.Start();
			TextAsset referencedAsset = base.Text.ReferencedAsset as TextAsset;
			this._view.Add(referencedAsset.Id, referencedAsset, base.X, base.Y, base.TargetScreen, base.Values);
		}


	}
}

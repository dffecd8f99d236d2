/*
 * Removes an on-screen text entry, keyed by the referenced asset's id, as soon as the action
 * starts. The view is fetched in SetApplication, which must run first.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets.Sequence.Actions;
	using GalsaNia.UnityPlugins.Game.View.InGame;

	internal class UnityRemoveOnScreenTextAction : RemoveOnScreenTextAction, IUnityAction
	{
		private OnScreenTextView _view;

		protected override void Start()
		{
			base.Start();
			this._view.Remove(base.Text.ReferencedAsset.Id);
		}

		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._view = application.InGameViewManager.OnScreenTextView;
		}
	}
}

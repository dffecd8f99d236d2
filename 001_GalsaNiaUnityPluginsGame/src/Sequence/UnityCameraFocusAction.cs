/*
 * Sequence action that asks the camera manager to focus on a target with the given zoom, pan and
 * duration; SetApplication must be called before Start.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets.Sequence.Actions;

	public class UnityCameraFocusAction : CameraFocusAction, IUnityAction
	{
		private GalsaNia.UnityPlugins.Game.AbstractGameApplication _application;

		protected override void Start()
		{
			this._application.CameraManager.Focus(base.Target, base.Zoom, base.Pan, base.Duration);
		}

		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._application = application;
		}
	}
}

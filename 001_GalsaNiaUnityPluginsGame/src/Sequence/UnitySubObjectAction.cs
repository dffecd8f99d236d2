/*
 * Enables or disables a named sub-object of a scene object when the action starts, depending on
 * the Enable flag. A missing scene object is skipped silently, and SetApplication must be called
 * first.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets.Sequence.Actions;
	using GalsaNia.UnityPlugins.Game;
	using GalsaNia.UnityPlugins.Game.SceneObjects;

	public class UnitySubObjectAction : SubObjectAction, IUnityAction
	{
		private GalsaNia.UnityPlugins.Game.AbstractGameApplication _application;

		protected override void Start()
		{
			base.Start();
			SceneObjectBase @object = this._application.SceneManager.GetObject(base.SceneObjectId);
			if (@object != null)
			{
				if (base.Enable)
				{
					@object.EnableSubObject(base.SubObjectId);
				}
				else
				{
					@object.DisableSubObject(base.SubObjectId);
				}
			}
		}

		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._application = application;
		}
	}
}

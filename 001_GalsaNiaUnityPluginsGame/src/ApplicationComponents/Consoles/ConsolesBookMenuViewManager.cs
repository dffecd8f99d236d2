/*
 * Replaces the main and ingame menus with their console versions, and passes the quit-permission
 * flag to the main menu. Any other view type falls back to the base factory.
 */
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
	using View.Menu.Main;
	using View.Menu.Main.Consoles;

	public class ConsolesBookMenuViewManager : BookMenuViewManager
	{
		private bool _allowQuitGame;
		
		public ConsolesBookMenuViewManager(AbstractGameApplication application, bool allowQuit) : base(application)
		{
			_allowQuitGame = allowQuit;
		}

		/// <summary>
		/// The checks compare exact types, so a T that only derives from MainMenuView or
		/// IngameMenuView falls through to the base implementation.
		/// </summary>
		protected override T InstantiateView<T>()
		{
			if (typeof (T) == typeof (MainMenuView))
			{
				return new ConsolesMainMenuView(Application.GuiElementFactory, this, _allowQuitGame) as T;
			}
			if (typeof (T) == typeof (IngameMenuView))
			{
				return new ConsolesIngameMenuView(Application.GuiElementFactory, this) as T;
			}
			return base.InstantiateView<T>();
		}
	}
}

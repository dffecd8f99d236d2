/*
 * Base for poker views: it keeps the owning MgPoker and receives the GUI system and element
 * factory in Start, which Stop clears again.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	internal abstract class AbstractPokerView
	{
		protected MgPoker _owner;
		protected GuiSystem _guiSystem;
		protected GuiElementFactory _factory;

		public AbstractPokerView(MgPoker owner)
		{
			_owner = owner;
		}
		
		public virtual void Start(GuiSystem guiSystem, GuiElementFactory factory )
		{
			_guiSystem = guiSystem;
			_factory = factory;
		}
		
		/// <summary>
		/// Both references stay null after Stop until the next Start.
		/// </summary>
		public virtual void Stop()
		{
			_guiSystem = null;
			_factory = null;
		}
		
		public abstract void Show();
		
		public abstract bool HasInput();
		
		public abstract void Pause();
		
		public abstract void Resume();
	}
}

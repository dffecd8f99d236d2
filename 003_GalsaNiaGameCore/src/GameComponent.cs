using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core
{
    /// <summary>
    /// Base of the game systems: each belongs to one game context.
    /// </summary>
    public class GameComponent
    {
        protected GameContext Context { get; private set; }

        public GameComponent(GameContext context)
        {
            Context = context;
        }
    }
}

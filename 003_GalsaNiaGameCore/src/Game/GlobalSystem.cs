/*
 * Holds the session's global game state and passes flag checks and edits through to it. Start must
 * run before the other methods, because currentState stays null until then. Passing a saved state
 * imports it through the context's game state. Without one, Start fetches the current global state
 * instead.
 */
namespace GalsaNia.Game.Core.Game
{
    public class GlobalSystem : GameComponent
    {
        private GlobalState currentState;

        public GlobalSystem(GameContext context)
            : base(context)
        { 
        }

        public void Start(GlobalState importState = null)
        {
            if (importState != null)
            {
                currentState = Context.GameState.ImportGlobalState(importState);
            }
            else
            {
                currentState = Context.GameState.GetGlobalState();
            }
        }

        public GlobalState ExportState()
        {
            return currentState.Export();
        }

        public bool HasFlag(string flag)
        {
            return currentState.HasFlag(flag);
        }

        public void AddFlag(string flag)
        {
            currentState.AddFlag(flag);
        }

        public void RemoveFlag(string flag)
        {
            currentState.RemoveFlag(flag);
        }
    }
}

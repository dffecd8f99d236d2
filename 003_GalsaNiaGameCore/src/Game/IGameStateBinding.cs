namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A data binding that works on the game state it is given, e.g. to keep its script data in
    /// it; GameState hands itself over when its binding implements this.
    /// </summary>
    public interface IGameStateBinding
    {
        void SetGameState(GameState state);
        void ClearGameState();
    }
}

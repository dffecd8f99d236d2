namespace GalsaNia.Game.Core.States.Events
{
    /// <summary>
    /// Called when an avatar movement has ended.
    /// </summary>
    public delegate void MoveCompleteHandler(MovementResult result);
}

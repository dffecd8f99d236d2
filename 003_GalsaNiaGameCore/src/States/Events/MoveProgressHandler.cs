namespace GalsaNia.Game.Core.States.Events
{
    /// <summary>
    /// Called while the avatar moves, with its remaining distance to the target.
    /// </summary>
    public delegate void MoveProgressHandler(float distanceToTarget);
}

namespace GalsaNia.Game.Core.States.Events
{
    /// <summary>
    /// How an avatar movement ended.
    /// </summary>
    public enum MovementResult
    {
        OK,
        Canceled
    }
}

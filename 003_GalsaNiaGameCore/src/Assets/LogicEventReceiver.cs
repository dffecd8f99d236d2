namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Takes the events sent to an asset's logic, e.g. its state chart instance.
    /// </summary>
    public delegate void LogicEventReceiver(string eventName, object data);
}

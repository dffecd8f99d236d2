namespace GalsaNia.Network
{
    /// <summary>
    /// A message that crosses the network connection, in either direction.
    /// </summary>
    public abstract class ProtoMessage
    {
    }
}

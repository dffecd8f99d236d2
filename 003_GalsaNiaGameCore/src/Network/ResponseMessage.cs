namespace GalsaNia.Network
{
    /// <summary>
    /// A message the game sends back to the remote side.
    /// </summary>
    public abstract class ResponseMessage : ProtoMessage
    {
    }
}

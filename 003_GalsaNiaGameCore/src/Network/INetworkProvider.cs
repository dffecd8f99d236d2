namespace GalsaNia.Network
{
    /// <summary>
    /// A connection to the remote side: hands each received message of a type to the handlers
    /// registered for it, and sends responses.
    /// </summary>
    public interface INetworkProvider
    {
        void RegisterMessage<T>(MessageHandler<T> handler) where T : ProtoMessage;
        void Send(ResponseMessage message);
    }
}

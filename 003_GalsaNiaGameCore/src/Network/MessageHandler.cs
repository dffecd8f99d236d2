/*
 * Callback registered for one message type, taking each received message of it.
 */
namespace GalsaNia.Network
{
    public delegate void MessageHandler<T>(T message) where T : ProtoMessage;
}

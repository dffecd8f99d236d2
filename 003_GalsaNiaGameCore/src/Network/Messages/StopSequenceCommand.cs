/*
 * A command message with no fields; its type alone is the whole request.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class StopSequenceCommand : ProtoMessage
    {
    }
}

/*
 * Incoming command naming the sequence to play, by its id.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class PlaySequenceCommand : ProtoMessage
    {
        public string SequenceId { get; set; }
    }
}

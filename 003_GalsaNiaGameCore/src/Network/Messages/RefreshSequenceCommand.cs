/*
 * Incoming command naming, by its id, the sequence to refresh.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class RefreshSequenceCommand : ProtoMessage
    {
        public string SequenceId { get; set; }
    }
}

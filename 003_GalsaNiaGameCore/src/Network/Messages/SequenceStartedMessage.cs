/*
 * A response message that carries one sequence id, set in the constructor and read-only
 * afterwards.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class SequenceStartedMessage : ResponseMessage
    {
        public string SequenceId { get; private set; }

        public SequenceStartedMessage(string sequenceId)
        {
            SequenceId = sequenceId;
        }
    }
}

/*
 * A response message that carries one sequence id, set in the constructor and read-only
 * afterwards.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class SequenceDoneMessage : ResponseMessage
    {
        public string SequenceId { get; private set; }

        public SequenceDoneMessage(string sequenceId)
        {
            SequenceId = sequenceId;
        }
    }
}

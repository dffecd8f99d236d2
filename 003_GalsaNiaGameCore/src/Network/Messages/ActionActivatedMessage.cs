/*
 * Response with the ids of a sequence and its activated action; as a ResponseMessage,
 * INetworkProvider.Send accepts it.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class ActionActivatedMessage : ResponseMessage
    {
        public string SequenceId { get; private set; }
        public string ActionId { get; private set; }

        public ActionActivatedMessage(string sequenceId, string actionId)
        {
            SequenceId = sequenceId;
            ActionId = actionId;
        }
    }
}

/*
 * Response with the ids of a sequence and its deactivated action, the counterpart of
 * ActionActivatedMessage; both are fixed at construction.
 */
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
    public class ActionDeactivatedMessage : ResponseMessage
    {
        public string SequenceId { get; private set; }
        public string ActionId { get; private set; }

        public ActionDeactivatedMessage(string sequenceId, string actionId)
        {
            SequenceId = sequenceId;
            ActionId = actionId;
        }
    }
}

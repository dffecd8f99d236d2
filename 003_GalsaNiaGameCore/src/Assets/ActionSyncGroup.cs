using System.Collections.Generic;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Actions of a sequence that start together; Id is null for a group of one action.
    /// </summary>
    public class ActionSyncGroup
    {
        public string Id { get; private set; }
        public List<SeqAction> Actions { get; private set; }

        public ActionSyncGroup(string id)
        {
            Id = id;
            Actions = new List<SeqAction>();
        }
    }
}

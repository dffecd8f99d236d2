using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// A transition on an event, taken when its condition holds; its actions run on the way.
    /// </summary>
    public class Transition
    {
        public string Event;
        public ICondition Condition;
        public List<IAction> Actions = new List<IAction>();
    }
}

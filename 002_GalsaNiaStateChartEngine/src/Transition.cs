using System;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// A transition on an event, taken when its condition holds; its actions run on the way.
    /// </summary>
    public class Transition
    {
        /// <summary>
        /// Space-separated event descriptors; null or empty makes the transition eventless.
        /// </summary>
        public string Event;
        public ICondition Condition;
        public List<IAction> Actions = new List<IAction>();
        public State Source;
        /// <summary>
        /// Resolved from TempTransition.TargetStateIds once all states are loaded; empty for a
        /// targetless transition.
        /// </summary>
        public List<State> Targets = new List<State>();
        /// <summary>
        /// type="internal": a compound source is not exited when all targets lie inside it.
        /// </summary>
        public bool Internal;

        public bool IsEventless
        {
            get { return string.IsNullOrEmpty(Event); }
        }

        /// <summary>
        /// SCXML matching: descriptor "a.b" (or "a.b.*") matches "a.b" and "a.b.c"; "*" matches
        /// every event.
        /// </summary>
        public bool Matches(string eventName)
        {
            if (IsEventless || eventName == null)
            {
                return false;
            }
            foreach (var part in Event.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var descriptor = part;
                if (descriptor == "*")
                {
                    return true;
                }
                if (descriptor.EndsWith(".*"))
                {
                    descriptor = descriptor.Substring(0, descriptor.Length - 2);
                }
                else if (descriptor.EndsWith("."))
                {
                    descriptor = descriptor.Substring(0, descriptor.Length - 1);
                }
                if (eventName == descriptor ||
                    (eventName.StartsWith(descriptor, StringComparison.Ordinal) && eventName[descriptor.Length] == '.'))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// The definition of a state chart, filled by an importer; running instances are made from it.
    /// </summary>
    public class StateChartTemplate
    {
        public string Id;
        public List<Parameter> Parameters = new List<Parameter>();
        /// <summary>
        /// Transitions whose targets are still to be resolved by ResolveTransitions.
        /// </summary>
        public List<TempTransition> Transitions = new List<TempTransition>();
        /// <summary>
        /// The &lt;scxml&gt; element itself; its children are the top-level states.
        /// </summary>
        public State Root;
        public Dictionary<string, State> States = new Dictionary<string, State>();

        public State GetState(string id)
        {
            State state;
            return id != null && States.TryGetValue(id, out state) ? state : null;
        }

        /// <summary>
        /// Registers a state under its id; states without id are kept out of the lookup.
        /// </summary>
        public void AddState(State state)
        {
            if (!string.IsNullOrEmpty(state.Id))
            {
                States[state.Id] = state;
            }
        }

        /// <summary>
        /// Fills every pending transition's Targets from its TargetStateIds and clears the list;
        /// throws on an unknown id.
        /// </summary>
        public void ResolveTransitions()
        {
            foreach (var temp in Transitions)
            {
                temp.t.Targets.Clear();
                if (string.IsNullOrEmpty(temp.TargetStateIds))
                {
                    continue;
                }
                foreach (var id in temp.TargetStateIds.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var target = GetState(id);
                    if (target == null)
                    {
                        throw new InvalidOperationException("state chart '" + Id + "': transition from '" +
                                                            temp.StartStateId + "' targets unknown state '" + id + "'");
                    }
                    temp.t.Targets.Add(target);
                }
            }
            Transitions.Clear();
        }
    }
}

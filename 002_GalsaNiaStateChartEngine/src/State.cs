using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// A state of a template: its children, initial transition, entry and exit actions and
    /// outgoing transitions. The chart's root is a State without parent.
    /// </summary>
    public class State
    {
        public string Id;
        public StateType Type;
        public State Parent;
        /// <summary>
        /// Position in document order; the root is 0.
        /// </summary>
        public int DocumentOrder;
        public List<State> Children = new List<State>();
        /// <summary>
        /// The transition taken on default entry of a compound state (from the initial attribute
        /// or an &lt;initial&gt; element), or a history state's default; null means the first child.
        /// </summary>
        public Transition Initial;
        public List<IAction> OnEntry = new List<IAction>();
        public List<IAction> OnExit = new List<IAction>();
        public List<Transition> Transitions = new List<Transition>();

        public bool IsHistory
        {
            get { return Type == StateType.DEEP_HISTORY || Type == StateType.SHALLOW_HISTORY; }
        }

        /// <summary>
        /// A non-parallel state with child states (history states do not count), or the root.
        /// </summary>
        public bool IsCompound
        {
            get
            {
                if (Type == StateType.PARALLEL || IsHistory)
                {
                    return false;
                }
                return Parent == null || GetChildStates().Count > 0;
            }
        }

        public bool IsAtomic
        {
            get { return !IsHistory && Type != StateType.PARALLEL && GetChildStates().Count == 0; }
        }

        /// <summary>
        /// The children that are real states, in document order (history states left out).
        /// </summary>
        public List<State> GetChildStates()
        {
            var result = new List<State>();
            foreach (var child in Children)
            {
                if (!child.IsHistory)
                {
                    result.Add(child);
                }
            }
            return result;
        }

        public bool IsDescendantOf(State ancestor)
        {
            for (var s = Parent; s != null; s = s.Parent)
            {
                if (s == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}

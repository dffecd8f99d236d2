/*
 * Holds the named animation states of an auto-animation controller and answers name lookups on
 * them, most of which throw when nothing matches. FindTransition searches the graph of states,
 * where each transition is an edge of cost 1. It returns the chain of transitions from a start
 * state to a target state. ApplySettings copies tuning from another config into the states both
 * share, while Merge and Copy add missing states and merge matching ones. UpdateTime forwards
 * frame time to every state.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{

    public class AutoAnimationConfig : ScriptableObject
    {

        public List<AutoAnimationState> states;

        public AutoAnimationConfig()
        {
            states = new List<AutoAnimationState>();
        }

        /// <summary>
        /// Search node: Cost counts transitions from the start state, and PreviousNode links back
        /// toward the start so the path can be rebuilt.
        /// </summary>
        private class AStarNode
        {

            public double Cost { get; set; }
            public AStarNode PreviousNode { get; set; }
            public string State { get; set; }

            public AStarNode(string stateName)
            {
                Cost = 0;
                PreviousNode = null;
                State = stateName;
            }

        }

        #region getters
        
        public IEnumerable<AutoAnimationState> States
        {
            get
            {
                for (int i = 0; i < states.Count; ++i) {
                    yield return states[i];
                }
            }
        }
        
        public AutoAnimationState GetState(string name)
        {
            // Throws rather than returning null; Expand checks HasState before calling it.
            AutoAnimationState s = states.Find(state => state.name == name);

            if (s != null) {
                return s;
            }

            throw new System.Exception("The AutoAnimationState '" + name + "' is unknown");
        }
        
        public bool HasState(string name)
        {
            return states.Exists(state => state.name == name);
        }
        
        public AutoAnimationState GetStateContainingAnimation(string name) {
            // States are searched in list order, so the first state that holds the animation wins.
            foreach (AutoAnimationState state in states) {
                if (state.HasAnimation(name)) {
                    return state;
                }
            }
            throw new System.Exception("The Animation '" + name + "' is not defined by any AutoAnimationState!");
        }

        public string GetStateNameContainingAnimation(string name) {
            return GetStateContainingAnimation(name).name;
        }

        public AutoAnimationItem GetAnimation(string name) {
            // Same list-order search as GetStateContainingAnimation, returning the item instead of
            // the state.
            foreach (AutoAnimationState state in states) {
                if (state.HasAnimation(name)) {
                    return state.GetAnimation(name);
                }
            }
            throw new System.Exception("The Animation '" + name + "' is unknown by the AutoAnimationController!");
        }
        
        public bool HasAnimation(string name) {
            foreach (AutoAnimationState state in states) {
                if (state.HasAnimation(name)) {
                    return true;
                }
            }
            return false;
        }

        #endregion

        public void UpdateTime(float deltaTime)
        {
            // Forwards the elapsed time to each state in list order.
            foreach (AutoAnimationState state in States) {
                state.UpdateTime(deltaTime);
            }
        }

        #region Auto animating

        /// <summary>
        /// Example with transitions A→B and B→C: A is taken and expanded, adding B with cost 1; B
        /// is taken next, adding C with cost 2; C matches, and FetchTransitions returns [A→B, B→C].
        /// A start equal to the target gives an empty array; an unreachable target gives null once
        /// the open list runs dry.
        /// </summary>
        public AutoAnimationTransitionItem[] FindTransition(string startState, string targetState)
        {
            var closed = new List<AStarNode>();
            var open = new List<AStarNode>();

            // First node in open list
            open.Add(new AStarNode(startState));

            // Main loop
            do {
                // Takes the node at the front of the open list; the loop runs at least once
                // because the start node was just added.
                AStarNode current = open[0];
                open.RemoveAt(0);

                // Goal reached
                if (current.State == targetState) {
                    return FetchTransitions(current);
                }

                Expand(current, open, closed);

                // closed list
                closed.Add(current);
            } while (open.Count > 0);

            return null;
        }

        // fill list
        private void Expand(AStarNode currentNode, List<AStarNode> open, List<AStarNode> closed)
        {
            // An unknown state expands to nothing, so a start state missing from the config yields
            // null unless it is also the target.
            if (!HasState(currentNode.State)) {
                return;
            }

            foreach (AutoAnimationTransitionItem transition in GetState(currentNode.State).Transitions) {

                // Check if node is in closed list
                if (closed.Exists(node => node.State == transition.targetState)) {
                    // Closed states are not revisited, which also stops cycles in the transition
                    // graph.
                    continue;
                }
                // node not in closed list

                // Cost is 1 or higher
                double cost = currentNode.Cost + 1;
                // current node is new node in open list or cost is higher
                AStarNode successor = open.Find(node => node.State == transition.targetState);
                // A target not yet in the open list gets a new node at its end. A node already
                // there is only rewired when this path is cheaper, and then the open list is
                // sorted again.
                if (successor == null) {
                    // new node
                    successor = new AStarNode(transition.targetState);
                    successor.PreviousNode = currentNode;
                    successor.Cost = cost;
                    open.Add(successor);
                } else if (successor.Cost > cost) {
                    // update on same node
                    successor.PreviousNode = currentNode;
                    successor.Cost = cost;

                    open.Sort(SortOpenList);
                }
            }
        }

        private int SortOpenList(AStarNode a, AStarNode b)
        {
            if (a.Cost == b.Cost) {
                return 0;
            } else {
                if (a.Cost < b.Cost) {
                    return 1;
                } else {
                    return -1;
                }
            }
        }

        private AutoAnimationTransitionItem[] FetchTransitions(AStarNode currentNode)
        {
            var transitions = new List<AutoAnimationTransitionItem>();

            // for every node but root node (because its the same node as the start state)
            while (currentNode.PreviousNode != null) {
                // Looks up the transition from the previous state to this one and inserts it at
                // the front, so the array runs from start to target; the root node adds nothing.
                transitions.Insert(0, GetState(currentNode.PreviousNode.State).GetTransition(currentNode.State));
                currentNode = currentNode.PreviousNode;
            }

            return transitions.ToArray();
        }

        #endregion

        #region importers

        public void ApplySettings(AutoAnimationConfig config)
        {
            // Only states present in both configs are updated; states found only in the other
            // config are ignored.
            foreach (AutoAnimationState state in states) {
                if (config.HasState(state.name)) {
                    state.ApplySettings(config.GetState(state.name));
                }
            }
        }

        internal AutoAnimationConfig Copy()
        {
            // Created with CreateInstance because the type is a ScriptableObject; merging into the
            // empty instance adds every state of this config.
            AutoAnimationConfig instance = CreateInstance<AutoAnimationConfig>();
            instance.Merge(this);
            return instance;
        }

        internal void Merge(AutoAnimationConfig config)
        {
            foreach (AutoAnimationState configState in config.states) {
                if (HasState(configState.name)) {
                    // A state with the same name is merged in place.
                    GetState(configState.name).Merge(configState);
                } else {
                    // In the editor the result of configState.Copy() is added; in a player the
                    // same state object is added and is then shared by both configs.
                    if (Application.isEditor) {
                        states.Add(configState.Copy());
                    } else {
                        states.Add(configState);
                    }
                }
            }
        }

        #endregion

        #region editor support
        
        /// <summary>
        /// Returns the first animation with that db_id, searching states in list order, or null
        /// when none matches, unlike the name lookups, which throw.
        /// </summary>
        public AutoAnimationItem FindAnimationByDbId(int id)
        {
            foreach (AutoAnimationState state in states) {
                foreach (AutoAnimationItem animation in state.Animations) {
                    if (animation.db_id == id) {
                        return animation;
                    }
                }
            }
            return null;
        }

        #endregion

    }

}

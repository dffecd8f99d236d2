/*
 * Runs a small state machine over motion states as one animation tree node. Queue records the
 * wanted states, inserting Idle between any two states that are not Idle. On each AddWeight,
 * UpdateQueue advances at most one step: it initializes from the queue, starts a registered
 * transition, or finishes one. Weight, time and enable calls go to the active transition if there
 * is one, otherwise to the current state's node.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{

    public class AnimationQueue : IAnimationTreeNode
    {
        /// <summary>
        /// Dictionary key for transitions. The default struct equality compares From and To, so
        /// each ordered pair maps to one transition.
        /// </summary>
        public struct TransitionType
        {
            MotionState From;
            MotionState To;

            public TransitionType(MotionState from, MotionState to)
            {
                this.From = from;
                this.To = to;
            }
        }

        public enum MotionState
        {
            Undefined,
            Idle,
            Move,
            /// <summary>
            /// Set while a transition plays. This value never comes out of the queue.
            /// </summary>
            Transition,
            Special
        }

        private Queue<MotionState> _queue = new Queue<MotionState>();
        private MotionState _currentState = MotionState.Undefined;
        private IAnimationTreeNode _currentStateAnimation;
        private IAnimationTransition _currentTransition;

        public bool IsDirty
        {
            get { return _dirty; }
        }

        /// <summary>
        /// Set whenever UpdateQueue changes state, and reset at the start of every UpdateQueue
        /// call, so it reflects only the latest step.
        /// </summary>
        bool _dirty = false;
       
        protected Dictionary<MotionState, IAnimationTreeNode> _stateEntries =
            new Dictionary<MotionState, IAnimationTreeNode>();
        
        protected Dictionary<TransitionType, IAnimationTransition> _transitionEntries =
            new Dictionary<TransitionType, IAnimationTransition>();


        public MotionState CurrentState
        {
            get
            {
                return this._currentState;
            }
        }

        public AnimationQueue(UnityEngine.Animation anim)
        :base(anim)
        { }

        public void Queue(MotionState next)
        {
            // Compares with the last queued state, or the current state if the queue is empty.
            // Example: current Move, Queue(Special) enqueues Idle then Special. A later
            // Queue(Special) adds nothing.
            MotionState target = (_queue.Count > 0) ? _queue.Last() : _currentState;
            if (target != next)
            {
                // Undefined also counts as not Idle. The first Queue(Move) on a fresh queue
                // therefore enqueues Idle and then Move.
                if (target != MotionState.Idle && next != MotionState.Idle)
                {
                    _queue.Enqueue(MotionState.Idle);
                }
                _queue.Enqueue(next);
            }
        }



        private void UpdateQueue()
        {
            _dirty = false;
  
            if (_queue.Count == 0) return;

            // queue has elements
            if (_currentState == MotionState.Undefined)
            {
                Debug.Log("Initializing Queue");
                // The first queued state is taken directly, with no transition. This path runs
                // only while the state is Undefined.
                _currentState = _queue.Dequeue();
                _currentStateAnimation = FindCurrentStateAnimation();
                if (_currentTransition != null) _currentTransition.SetEnabled(false);
                _dirty = true;
            }
            else
            {
                if (_currentTransition == null)
                {
                    // Peeks without dequeuing, so the target stays queued during the transition.
                    // If no transition is registered for the pair, or it is not possible yet, the
                    // queue waits and retries on the next AddWeight.
                    MotionState nextState = _queue.Peek();
                    IAnimationTransition t  = FindTransition(_currentState, nextState);
                    if (t != null && t.IsTransitionPossible(_currentStateAnimation))
                    {
                        Debug.Log("Begin Transition");
                        t.BeginTransition(_currentStateAnimation);
                        _currentTransition = t;
                        _currentStateAnimation.SetEnabled(false);
                        _currentStateAnimation = null;
                        // The state node is disabled and dropped. Until the transition ends, all
                        // delegated calls go to the transition.
                        _currentState = MotionState.Transition;
                        _dirty = true;
                    }
                }
                else if (_currentTransition != null)
                {
                    if (_currentTransition.IsTransitionComplete())
                    {
                        Debug.Log("Stop Transition");
                        // The peeked target is dequeued only now. EndTransition sets the new
                        // node's start time before the node is enabled.
                        _currentState = _queue.Dequeue();
                        _currentStateAnimation = FindCurrentStateAnimation();
                        _currentTransition.EndTransition(_currentStateAnimation);
                        _currentTransition.SetEnabled(false);
                        _currentTransition = null;
                        _currentStateAnimation.SetEnabled(true);
                        _dirty = true;
                    }
                }
            }
            


        }


        private IAnimationTransition FindTransition(MotionState currentState, MotionState targetState)
        {
            TransitionType type = new TransitionType(currentState, targetState);
            if (_transitionEntries.ContainsKey(type))
            {
                return _transitionEntries[type];
            }
            else
            {
                return null;
            }
        }

        


        private IAnimationTreeNode FindCurrentStateAnimation()
        {
            // Linear search that gives the same result as a key lookup. Returns null when no node
            // is registered for the current state.
            foreach (var v in _stateEntries)
            {
                if (v.Key == _currentState)
                {
                    return v.Value;
                }
            }

            return null;
        }

        public void AddTransition(MotionState fromState, MotionState toState, IAnimationTransition transition)
        {
            // Dictionary.Add throws on a second transition for the same pair. Add does the same
            // for states.
            _transitionEntries.Add(new TransitionType(fromState, toState), transition);
        }


        public void Add(MotionState state, IAnimationTreeNode node) 
        {
            _stateEntries.Add(state, node);
        }
        
        public override void AddWeight(float parentWeight)
        {
            // The state machine advances only here, once per weight pass, before weight goes to
            // whichever node is now active.
            UpdateQueue();
            if (_currentTransition != null)
            {
                _currentTransition.AddWeight(parentWeight);
            }
            else if (_currentStateAnimation != null)
            {
                _currentStateAnimation.AddWeight(parentWeight);
            }
        }

        public override float GetCurrentTime()
        {
            if (_currentTransition != null)
            {
                return _currentTransition.GetCurrentTime();
            }
            else if (_currentStateAnimation != null)
            {
                return _currentStateAnimation.GetCurrentTime();
            }
            else return 0;
        }

        public override void SetCurrentTime(float time)
        {
            if (_currentTransition != null)
            {
                _currentTransition.SetCurrentTime(time);
            }
            else if (_currentStateAnimation != null)
            {
                _currentStateAnimation.SetCurrentTime(time);
            }
        }

        public override void ClearWeight()
        {
            if (_currentTransition != null)
            {
                _currentTransition.ClearWeight();
            }
            
            // Weight is cleared on every registered state node, not just the active one, so nodes
            // that were switched away from keep no stale weight.
            foreach (var v in _stateEntries)
            {
                v.Value.ClearWeight();
            }
        }

        public override void SetEnabled(bool enabled)
        {
            if (_currentTransition != null)
            {
                _currentTransition.SetEnabled(enabled);
            }
            else if (_currentStateAnimation != null)
            {
                _currentStateAnimation.SetEnabled(enabled);
            }
        }

        public override bool IsPlaying()
        {
            if (_currentTransition != null)
            {
                return _currentTransition.IsPlaying();
            }
            else if (_currentStateAnimation != null)
            {
                return _currentStateAnimation.IsPlaying();
            }
            return false;
        }
    }
}

/*
 * Base for system event handlers driven by a small state machine. Subclasses register states with
 * optional enter and exit callbacks, add transitions keyed by event and guarded by optional
 * conditions, and call SendEvent to move between states. Each state keeps its transitions per
 * event in the order they were added. On a transition, the old state's exit runs, then the current
 * state changes, then the new state's enter runs. The initial state's enter callback is not run
 * when that state is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SystemEventHandlers
{
    public abstract class AbstractStateMachineSystemEventHandler<ST, ET> : AbstractSystemEventHandler
    {
        public delegate bool SystemEventCondition();

        private class SystemEventTransition
        {
            private SystemEventCondition _condition;
            private ST _targetState;
            public ST TargetState { get { return _targetState; } }

            public SystemEventTransition(ST target, SystemEventCondition condition)
            {
                _targetState = target;
                _condition = condition;
            }

            public bool MayTakeTransition()
            {
                // A transition without a condition is always taken.
                if (_condition == null)
                    return true;
                else
                    return _condition();
            }
        }

        private class SystemEventState
        {
            private Dictionary<ET, List<SystemEventTransition>> _events;
            private Action _onEnter;
            private Action _onExit;

            public SystemEventState(Action onEnter, Action onExit)
            {
                _onEnter = onEnter;
                _onExit = onExit;
                _events = new Dictionary<ET, List<SystemEventTransition>>();
            }

            public void Enter()
            {
                if (_onEnter != null)
                    _onEnter();
            }

            public void Exit()
            {
                if (_onExit != null)
                    _onExit();
            }

            public void AddTransition(ET evt, ST target, SystemEventCondition condition)
            {
                if (!_events.ContainsKey(evt))
                    _events.Add(evt, new List<SystemEventTransition>());

                _events[evt].Add(new SystemEventTransition(target, condition));
            }

            public bool SendEvent(ET evt, out ST newTargetState)
            {
                if (_events.ContainsKey(evt))
                {
                    // The first transition whose condition passes is used, so an unconditional
                    // transition added first hides any later ones for the same event.
                    foreach (var t in _events[evt])
                    {
                        if (t.MayTakeTransition())
                        {
                            newTargetState = t.TargetState;
                            return true;
                        }
                    }
                }

                // An unknown event, or one with no passing condition, leaves the state unchanged.
                newTargetState = default(ST);
                return false;
            }

            
        }

        private Dictionary<ST, SystemEventState> _states = new Dictionary<ST, SystemEventState>();

        private ST _currentState;
        protected ST CurrentState { get { return _currentState; } }

        /// <summary>
        /// Because this sets the current state, the last AddInitialState call decides the start
        /// state.
        /// </summary>
        protected void AddInitialState(ST state, Action stateEnter = null, Action stateExit = null)
        {
            _currentState = state;
            AddState(state, stateEnter, stateExit);
        }

        protected void AddState(ST state, Action stateEnter = null, Action stateExit = null)
        {
            // Dictionary.Add throws if the same state is registered twice.
            _states.Add(state, new SystemEventState(stateEnter, stateExit));
        }

        protected void AddTransition(ST from, ET evt, ST to, SystemEventCondition condition = null)
        {
            // The source state must be added first, or the indexer throws KeyNotFoundException;
            // the target state must be registered before this transition fires.
            _states[from].AddTransition(evt, to, condition);
        }

        protected void SendEvent(ET evt)
        {
            ST newState;
            if (_states[_currentState].SendEvent(evt, out newState))
            {
                Debug.Log("[State] Transition from " + _currentState + " to " + newState);
                _states[_currentState].Exit();
                _currentState = newState;
                _states[_currentState].Enter();
            }
        }

    }
}

/*
 * Runs the game's minigames as an application component. Init searches the executing assembly for
 * minigame types and creates one instance per minigame id. The component then follows the active
 * GameContext by moving its MinigameStarted and MinigameStopped subscriptions from the old
 * context's minigame system to the new one. A start event makes the matching instance current.
 * Until a stop event clears it, that instance receives the per-frame update and scene changes, and
 * it is paused outside Ingame and resumed in it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.Minigames;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Manager for minigame Assets. Will load all available Minigames and setup
    /// a link between GameContext and Scene state if available.
    /// </summary>
    public class MinigameManager : AbstractApplicationComponent
    {
        #region members

        /// <summary>
        /// Minigame instances keyed by the id from their MinigameAttribute; filled in Init and only
        /// read afterwards.
        /// </summary>
        private Dictionary<string, AbstractMinigame> _minigames;
        /// <summary>
        /// The running minigame, or null; every forwarding method does nothing while it is null.
        /// </summary>
        private AbstractMinigame _currentMinigame;

        #endregion

        public MinigameManager(AbstractGameApplication application)
            : base(application)
        { }
        
        public override void Init()
        {
            _minigames = new Dictionary<string, AbstractMinigame>();

            // Only this assembly is scanned, so a minigame class must live in it to be found.
            foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsSubclassOf(typeof(AbstractMinigame)))
                {
                    // A type carrying several MinigameAttribute entries is instantiated once per
                    // id, giving separate instances.
                    foreach (MinigameAttribute attr in type.GetCustomAttributes(typeof(MinigameAttribute), false))
                    {
                        // The first type found for an id wins; later types with the same id are
                        // skipped without a log entry.
                        if (!_minigames.ContainsKey(attr.MinigameId))
                        {
                            try
                            {
                                // This needs a constructor that accepts this manager as its single
                                // argument. A missing constructor, or an abstract subclass, throws
                                // and lands in the catch below, so that minigame is only logged
                                // and left out.
                                AbstractMinigame minigame = Activator.CreateInstance(type, this) as AbstractMinigame;
                                if(minigame != null)
                                {
                                    _minigames.Add(attr.MinigameId, minigame);
                                }
                            }
                            catch(Exception e)
                            {
                                Debug.LogWarning(String.Format("Unable to instaniate Minigame '{0}': {1}", attr.MinigameId, e.Message));
                            }
                        }
                    }
                }
            }
            
            base.Init();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // Unsubscribing from the old context first keeps a replaced context from still
            // starting or stopping this manager's minigames.
            if (oldContext != null)
            {
                oldContext.MinigameSystem.MinigameStarted -= MinigameStarted;
                oldContext.MinigameSystem.MinigameStopped -= MinigameStopped;
            }
            if (newContext != null)
            {
                newContext.MinigameSystem.MinigameStarted += MinigameStarted;
                newContext.MinigameSystem.MinigameStopped += MinigameStopped;
            }
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            base.OnApplicationStateChanged(oldState, newState);

            // Any state other than Ingame pauses. For example, a switch to a menu state pauses the
            // current instance, and a return to Ingame resumes that same instance.
            if(_currentMinigame != null)
            {
                if(newState == ApplicationState.Ingame)
                {
                    _currentMinigame.Resume();
                }
                else
                {
                    _currentMinigame.Pause();
                }
            }
        }

        // ----------------------------------------------------------

        #region event handlers

        /// <summary>
        /// Event Handler for MinigameStart Events
        /// </summary>
        private void MinigameStarted(Minigame minigame)
        {
            // A start event is ignored while another minigame is current or when no local instance
            // has that id. Unknown ids therefore never reach StartMinigame's throwing lookup.
            if(_currentMinigame == null && _minigames.ContainsKey(minigame.Id))
            {
                StartMinigame(minigame.Id);
            }
        }

        #endregion

        // ----------------------------------------------------------

        #region API

        /// <summary>
        /// Start a Minigame with given id. Will throw KeyNotFoundException
        /// if minigame is not available.
        /// </summary>
        /// <param name="id"></param>
        public void StartMinigame(string id)
        {
            // The lookup throws before _currentMinigame is assigned, so an unknown id leaves the
            // previous value in place.
            _currentMinigame = _minigames[id];
            _currentMinigame.StartMinigame();
        }

        /// <summary>
        /// Stop the currently running Minigame if one is running.
        /// </summary>
        public void StopCurrentMinigame()
        {
            if (_currentMinigame != null)
            {
                _currentMinigame.StopMinigame();
                // Cleared after StopMinigame so the stopped instance no longer receives updates;
                // with none current the call does nothing.
                _currentMinigame = null;
            }
        }

        /// <summary>
        /// Event Handler for MinigameStop Events.
        /// </summary>
        private void MinigameStopped()
        {
            StopCurrentMinigame();
        }

        /// <summary>
        /// Updates the running Minigame.
        /// </summary>
        public override void OnUpdate()
        {
            if (_currentMinigame != null)
            {
                _currentMinigame.Update();
            }
        }

        /// <summary>
        /// Notify the Minigame about scene changes.
        /// </summary>
        public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
        {
            if(_currentMinigame != null)
            {
                _currentMinigame.OnSceneChanged(request);
            }
        }

        /// <summary>
        /// Lets the current minigame know about a named event that occured.
        /// </summary>
        public void SendEvent(string eventName)
        {
            if(_currentMinigame != null && Context != null)
            {
                // The event goes to the context's minigame system rather than directly to
                // _currentMinigame. It is dropped when no minigame is current or no context is
                // set.
                Context.MinigameSystem.SendEvent(eventName);
            }
        }

        #endregion
    }
}

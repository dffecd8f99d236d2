using System;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Runs one minigame at a time and passes the minigame's events to its logic.
    /// </summary>
    public class MinigameSystem : GameComponent
    {
        public EventUtil<Action<Minigame>> MinigameStarted = new EventUtil<Action<Minigame>>();
        public EventUtil<Action> MinigameStopped = new EventUtil<Action>();

        private Minigame _current;

        public MinigameSystem(GameContext context)
            : base(context)
        {
        }

        public bool IsActive
        {
            get { return _current != null; }
        }

        /// <summary>
        /// Ignored while another minigame runs.
        /// </summary>
        public void Start(Minigame minigame)
        {
            if (_current != null)
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "Minigame " + _current.Id + " still runs, " + minigame.Id + " not started");
                return;
            }
            _current = minigame;
            MinigameStarted.Invoke(minigame);
        }

        public void Stop()
        {
            if (_current != null)
            {
                _current = null;
                MinigameStopped.Invoke();
            }
        }

        /// <summary>
        /// Sends the event to the running minigame's logic; without one it is dropped.
        /// </summary>
        public void SendEvent(string eventName)
        {
            if (_current != null)
            {
                Context.SendToLogic(_current.GetLogic(), eventName, null);
            }
        }
    }
}

using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// One step of an action sequence. The sequence prepares it, starts it once it may activate,
    /// updates it until it is Done and then completes it. A step that does not complete itself
    /// is Done once its Duration (seconds) has passed, or right after Start when it has none.
    /// </summary>
    public class SeqAction
    {
        public delegate void ActionEventHandler(SeqAction action);

        public event ActionEventHandler ActionActivated;
        public event ActionEventHandler ActionDeactivated;

        /// <summary>
        /// The game the action plays in; set when the sequence prepares the action.
        /// </summary>
        protected GameContext context;

        private int _elapsed;

        /// <summary>
        /// The type name the action was built from.
        /// </summary>
        public string Type { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Actions in a row with the same sync group start together; null makes a group of one.
        /// </summary>
        public string SyncGroup { get; set; }

        /// <summary>
        /// Seconds after which an action that does not complete itself is Done.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Whether the action waits for what it started; actions that read it finish at once
        /// when false.
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// Whether the chapter preloads what the action uses.
        /// </summary>
        public bool Preload { get; set; }

        public bool Done { get; set; }
        public bool IsActive { get; private set; }
        public ActionSequence OwnerSequence { get; set; }

        /// <summary>
        /// Milliseconds since the action started.
        /// </summary>
        public int Elapsed
        {
            get { return _elapsed; }
        }

        public SeqAction()
        {
            Blocking = true;
        }

        /// <summary>
        /// True for actions that set Done themselves (by a callback or their own Update); the
        /// base then neither ends them after Start nor by Duration.
        /// </summary>
        protected virtual bool CompletesItself
        {
            get { return false; }
        }

        /// <summary>
        /// Called while the action waits for its group to start.
        /// </summary>
        public virtual void PrepareActivation()
        {
        }

        public virtual bool MayActivate()
        {
            return true;
        }

        protected virtual void Start()
        {
        }

        public virtual void Update(int milliseconds)
        {
            _elapsed += milliseconds;
            if (!CompletesItself && _elapsed >= Duration * 1000f)
            {
                Done = true;
            }
        }

        /// <summary>
        /// Called once the action is Done, before the next group starts.
        /// </summary>
        protected virtual void Complete()
        {
        }

        /// <summary>
        /// Called when the sequence is stopped while the action runs.
        /// </summary>
        public virtual void Abort()
        {
        }

        /// <summary>
        /// Finishes the action now; an action that must run to its end overrides this.
        /// </summary>
        public virtual void Skip()
        {
            Done = true;
        }

        /// <summary>
        /// A named event sent to the running sequences (e.g. from an animation).
        /// </summary>
        public virtual void OnSequenceEvent(string name)
        {
        }

        internal void Prepare(ActionSequence owner, GameContext gameContext)
        {
            OwnerSequence = owner;
            context = gameContext;
            Done = false;
            IsActive = false;
            _elapsed = 0;
            PrepareActivation();
        }

        internal void Activate()
        {
            IsActive = true;
            _elapsed = 0;
            if (ActionActivated != null)
            {
                ActionActivated(this);
            }
            Start();
            if (!CompletesItself && Duration <= 0f)
            {
                Done = true;
            }
        }

        internal void Deactivate(bool aborted)
        {
            IsActive = false;
            if (aborted)
            {
                Abort();
            }
            else
            {
                Complete();
            }
            if (ActionDeactivated != null)
            {
                ActionDeactivated(this);
            }
        }
    }
}

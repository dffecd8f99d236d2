using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Plays action sequences on channels, one sequence at a time per channel and the rest
    /// queued. Channel -1 is the main one: it makes the player active, the others play in the
    /// background.
    /// </summary>
    public class ActionSequencePlayer
    {
        public delegate void SequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e);
        public delegate void SequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e);

        public const int MainChannel = -1;

        public event SequencePlayerActiveChanged ActiveChanged;
        public event SequencePlayerBlockingChanged BlockingChanged;

        protected Dictionary<int, Queue<ActionSequence>> sequenceQueues = new Dictionary<int, Queue<ActionSequence>>();

        private readonly GameContext _context;
        private ISequencePlayerLogger _logger;
        private bool _wasActive;
        private bool _wasBlocking;

        public ActionSequencePlayer(GameContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Whether a sequence plays or waits on the main channel.
        /// </summary>
        public bool IsActive
        {
            get { return PlayingMainSequence != null; }
        }

        /// <summary>
        /// Whether a playing blocking sequence keeps the player's input away.
        /// </summary>
        public bool IsBlocking
        {
            get { return PlayingSequences.Any(seq => seq.Blocking); }
        }

        public ActionSequence PlayingMainSequence
        {
            get
            {
                Queue<ActionSequence> queue;
                return sequenceQueues.TryGetValue(MainChannel, out queue) && queue.Count > 0 ? queue.Peek() : null;
            }
        }

        /// <summary>
        /// The sequence at the head of each channel.
        /// </summary>
        public IEnumerable<ActionSequence> PlayingSequences
        {
            get
            {
                return sequenceQueues.Values.Where(queue => queue.Count > 0).Select(queue => queue.Peek()).ToList();
            }
        }

        public void SetLogger(ISequencePlayerLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Queues the sequence on the channel; with queued false the channel's sequences are
        /// aborted first so that it plays at once. It starts with the next Update.
        /// </summary>
        public void PlaySequence(ActionSequence seq, int channel = MainChannel, bool queued = true)
        {
            if (seq == null)
            {
                return;
            }
            if (!queued)
            {
                AbortSequence(channel);
            }
            Queue<ActionSequence> queue;
            if (!sequenceQueues.TryGetValue(channel, out queue))
            {
                queue = new Queue<ActionSequence>();
                sequenceQueues[channel] = queue;
            }
            queue.Enqueue(seq);
            RaiseStateChanges();
        }

        /// <summary>
        /// Aborts the running sequence of the channel and drops the ones queued behind it.
        /// </summary>
        public void AbortSequence(int channel)
        {
            Queue<ActionSequence> queue;
            if (!sequenceQueues.TryGetValue(channel, out queue))
            {
                return;
            }
            while (queue.Count > 0)
            {
                ActionSequence seq = queue.Dequeue();
                if (seq.IsRunning)
                {
                    seq.Abort();
                    StopSequence(seq, channel);
                }
            }
            RaiseStateChanges();
        }

        /// <summary>
        /// Asks the actions of the blocking (or else the main) sequence to finish now.
        /// </summary>
        public void Skip()
        {
            ActionSequence seq = PlayingSequences.FirstOrDefault(s => s.Blocking) ?? PlayingMainSequence;
            if (seq != null && seq.IsRunning)
            {
                seq.Skip();
            }
        }

        /// <summary>
        /// Aborts every channel.
        /// </summary>
        public void Stop()
        {
            foreach (int channel in sequenceQueues.Keys.ToList())
            {
                AbortSequence(channel);
            }
        }

        /// <summary>
        /// Aborts every channel and forgets them.
        /// </summary>
        public void Reset()
        {
            Stop();
            sequenceQueues.Clear();
            RaiseStateChanges();
        }

        /// <summary>
        /// Hands a named event to the actions of the running sequences.
        /// </summary>
        public void SendSequenceEvent(string name)
        {
            foreach (ActionSequence seq in PlayingSequences)
            {
                if (seq.IsRunning)
                {
                    seq.SendEvent(name);
                }
            }
        }

        /// <summary>
        /// Steps every channel: starts its head sequence, updates it and ends it when done.
        /// </summary>
        public void Update(int milliseconds)
        {
            foreach (int channel in sequenceQueues.Keys.ToList())
            {
                Queue<ActionSequence> queue = sequenceQueues[channel];
                if (queue.Count == 0)
                {
                    continue;
                }
                ActionSequence seq = queue.Peek();
                if (!seq.IsRunning)
                {
                    StartSequence(seq, channel);
                }
                if (seq.Update(milliseconds) && queue.Count > 0 && queue.Peek() == seq)
                {
                    queue.Dequeue();
                    StopSequence(seq, channel);
                }
            }
            RaiseStateChanges();
        }

        protected virtual void StartSequence(ActionSequence seq, int channel)
        {
            seq.IsBackgroundSequence = channel != MainChannel;
            seq.Begin(_context);
            if (_logger != null)
            {
                _logger.SequenceStarted(seq, channel);
            }
        }

        /// <summary>
        /// Called when a sequence ends, done or aborted.
        /// </summary>
        protected virtual void StopSequence(ActionSequence seq, int channel)
        {
            if (_logger != null)
            {
                _logger.SequenceDone(seq, channel);
            }
        }

        private void RaiseStateChanges()
        {
            bool active = IsActive;
            if (active != _wasActive)
            {
                _wasActive = active;
                if (ActiveChanged != null)
                {
                    ActiveChanged(this, new SequencePlayerActiveChangedEventArgs(active));
                }
            }
            bool blocking = IsBlocking;
            if (blocking != _wasBlocking)
            {
                _wasBlocking = blocking;
                if (BlockingChanged != null)
                {
                    BlockingChanged(this, new SequencePlayerBlockingChangedEventArgs(blocking));
                }
            }
        }
    }
}

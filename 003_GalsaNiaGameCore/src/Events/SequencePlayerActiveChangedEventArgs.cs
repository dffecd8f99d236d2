using System;

namespace GalsaNia.Game.Core.Events
{
    /// <summary>
    /// Whether the sequence player now plays a sequence.
    /// </summary>
    public class SequencePlayerActiveChangedEventArgs : EventArgs
    {
        public bool Active { get; private set; }

        public SequencePlayerActiveChangedEventArgs(bool active)
        {
            Active = active;
        }
    }
}

using System;

namespace GalsaNia.Game.Core.Events
{
    /// <summary>
    /// Whether the sequence player now blocks the player's input.
    /// </summary>
    public class SequencePlayerBlockingChangedEventArgs : EventArgs
    {
        public bool Blocking { get; private set; }

        public SequencePlayerBlockingChangedEventArgs(bool blocking)
        {
            Blocking = blocking;
        }
    }
}

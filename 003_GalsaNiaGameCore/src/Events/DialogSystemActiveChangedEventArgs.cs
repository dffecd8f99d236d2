using System;

namespace GalsaNia.Game.Core.Events
{
    /// <summary>
    /// Whether the dialog system now shows options.
    /// </summary>
    public class DialogSystemActiveChangedEventArgs : EventArgs
    {
        public bool Active { get; private set; }

        public DialogSystemActiveChangedEventArgs(bool active)
        {
            Active = active;
        }
    }
}

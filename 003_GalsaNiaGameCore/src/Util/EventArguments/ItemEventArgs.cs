using System;

namespace GalsaNia.Game.Core.Util.EventArguments
{
    /// <summary>
    /// Event data that is one value.
    /// </summary>
    public class ItemEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public ItemEventArgs(T value)
        {
            Value = value;
        }
    }
}

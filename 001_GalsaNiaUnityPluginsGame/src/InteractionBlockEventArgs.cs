/*
 * Event data for a change of interaction block flags, carrying the old and new flag sets and
 * deciding whether interaction is allowed.
 */
using System;

namespace GalsaNia.UnityPlugins.Game
{
    public class InteractionBlockEventArgs : EventArgs
    {
        private readonly BlockOperations _value;
        private readonly BlockOperations _prev;
        private readonly bool _abortableSequences;

        public InteractionBlockEventArgs(BlockOperations prev, BlockOperations value, bool abortableSequences)
        {
            this._value = value;
            this._prev = prev;
            this._abortableSequences = abortableSequences;
        }

        public BlockOperations Flags { get { return this._value; } }
        public BlockOperations PrevFlags { get { return this._prev; } }
        public bool MayInteract()
        {
            // With abortable sequences, an ActiveSequence flag alone still allows interaction.
            if (this._abortableSequences)
                return MayInteract(BlockOperations.ActiveSequence);
            else
                return MayInteract(BlockOperations.None);
        }
        public bool MayInteract(BlockOperations ignoreOperation)
        {
            // Clears the ignored bits and then requires no flag to remain; for example,
            // ActiveSequence|DialogSystem with ActiveSequence ignored leaves DialogSystem, so the
            // result is false.
            return (this._value & ~ignoreOperation) == BlockOperations.None;
        }
    }
}

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Told when the sequence player starts and ends a sequence.
    /// </summary>
    public interface ISequencePlayerLogger
    {
        void SequenceStarted(ActionSequence seq, int channel);
        void SequenceDone(ActionSequence seq, int channel);
    }
}

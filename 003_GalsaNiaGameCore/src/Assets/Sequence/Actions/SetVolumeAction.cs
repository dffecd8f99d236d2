namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Sets the music or effects volume over Time seconds.
    /// </summary>
    public class SetVolumeAction : SeqAction
    {
        public enum SetVolumeTarget
        {
            Music,
            Effects
        }

        public SetVolumeTarget Target { get; set; }
        public float Volume { get; set; }
        public float Time { get; set; }
    }
}

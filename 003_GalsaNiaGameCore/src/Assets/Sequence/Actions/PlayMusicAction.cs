/*
 * Holds the settings of a music start; the constructor makes a track loop at full volume unless
 * the sequence data sets otherwise.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Starts a music track.
    /// </summary>
    public class PlayMusicAction : SeqAction
    {
        public string MusicId { get; set; }
        public int Priority { get; set; }
        public float Volume { get; set; }
        public float Fade { get; set; }
        public bool Loop { get; set; }

        public PlayMusicAction()
        {
            Volume = 1f;
            Loop = true;
        }
    }
}

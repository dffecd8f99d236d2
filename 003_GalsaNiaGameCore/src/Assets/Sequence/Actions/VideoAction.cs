/*
 * Names the video to play; the action sets Done itself rather than ending by Duration.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Plays a video.
    /// </summary>
    public class VideoAction : SeqAction
    {
        public string VideoId { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Sets a character's emotion.
    /// </summary>
    public class EmotionAction : SeqAction
    {
        public string Character { get; set; }
        public string Emotion { get; set; }
    }
}

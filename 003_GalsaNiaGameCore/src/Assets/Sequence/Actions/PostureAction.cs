namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Sets a character's posture.
    /// </summary>
    public class PostureAction : SeqAction
    {
        public string Character { get; set; }
        public string Posture { get; set; }
    }
}

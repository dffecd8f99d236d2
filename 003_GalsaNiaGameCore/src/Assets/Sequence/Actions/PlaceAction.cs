namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Places a character at a position at once.
    /// </summary>
    public class PlaceAction : SeqAction
    {
        public string Character { get; set; }
        public string Position { get; set; }
    }
}

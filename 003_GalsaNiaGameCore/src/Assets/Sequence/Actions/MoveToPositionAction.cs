namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Walks a character exactly to a position.
    /// </summary>
    public class MoveToPositionAction : CharacterMoveAction
    {
        public string Position { get; set; }
    }
}

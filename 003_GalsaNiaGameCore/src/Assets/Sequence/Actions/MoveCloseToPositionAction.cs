namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Walks a character to within DistanceTolerance of a position.
    /// </summary>
    public class MoveCloseToPositionAction : CharacterMoveAction
    {
        public string Position { get; set; }
        public float DistanceTolerance { get; set; }
    }
}

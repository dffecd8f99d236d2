namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Walks a character close to the sequence's target item.
    /// </summary>
    public class MoveToInteractionTargetAction : CharacterMoveAction
    {
        public float Tolerance { get; set; }
    }
}

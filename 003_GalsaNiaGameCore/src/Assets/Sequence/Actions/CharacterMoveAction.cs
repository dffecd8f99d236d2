namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// An action that moves a character: the named one, or the current character when none is
    /// named.
    /// </summary>
    public class CharacterMoveAction : SeqAction
    {
        public string Character { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }

        public string GetTargetCharacterId()
        {
            if (!string.IsNullOrEmpty(Character))
            {
                return Character;
            }
            Character current = context == null ? null : context.CurrentCharacter;
            return current == null ? null : current.Id;
        }
    }
}

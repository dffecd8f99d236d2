using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows a text on screen for Duration seconds, or for good when Persistent.
    /// </summary>
    public class OnScreenTextAction : SeqAction
    {
        public AssetReference Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public string TargetScreen { get; set; }
        public bool Persistent { get; set; }

        /// <summary>
        /// A persistent text is kept in the game state, so a load shows it again.
        /// </summary>
        protected override void Complete()
        {
            base.Complete();
            if (Persistent)
            {
                context.GameState.AddPersistentOnScreenText(Text.AssetId, X, Y);
            }
        }
    }
}

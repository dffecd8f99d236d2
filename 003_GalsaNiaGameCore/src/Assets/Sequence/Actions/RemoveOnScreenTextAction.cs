/*
 * Drops a persistent on-screen text from the game state as soon as the action starts, so a later
 * load no longer shows it.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Removes an on-screen text.
    /// </summary>
    public class RemoveOnScreenTextAction : SeqAction
    {
        public AssetReference Text { get; set; }

        protected override void Start()
        {
            base.Start();
            context.GameState.RemovePersistentOnScreenText(Text.AssetId);
        }
    }
}

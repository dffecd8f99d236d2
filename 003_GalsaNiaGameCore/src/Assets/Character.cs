using GalsaNia.Game.Core.Game;
using Pixelpracht.Drawing;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A character: an item that can be played, joins the party and speaks in its colour.
    /// </summary>
    public class Character : ItemAsset
    {
        public Color SpeechColor { get; set; }

        public override void BindState(GameState state)
        {
            CurrentState = state.GetCharacterState(Id);
        }

        /// <summary>
        /// Null while the character is in no scene or its scene is not found.
        /// </summary>
        public Scene GetCurrentScene()
        {
            return Find(CurrentState.CurrentScene) as Scene;
        }
    }
}

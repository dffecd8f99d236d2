/*
 * Defines the sequence action that shows the credits, with CompletesItself set to true.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows the credits.
    /// </summary>
    public class ShowCreditsAction : SeqAction
    {
        /// <summary>
        /// Returns true, as the shot, sound, speech, stub and wait-scene actions also do.
        /// </summary>
        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}

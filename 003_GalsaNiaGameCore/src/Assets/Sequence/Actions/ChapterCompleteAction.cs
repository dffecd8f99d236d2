/*
 * A sequence step that finishes itself, so the base never ends it after Start or by Duration.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Ends the chapter.
    /// </summary>
    public class ChapterCompleteAction : SeqAction
    {
        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}

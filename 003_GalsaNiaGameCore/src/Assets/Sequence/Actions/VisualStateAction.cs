/*
 * Sets a scene object's visual state and offers the object id and state through IVisualStateUser,
 * so other code can read them without knowing this action type; it finishes itself, not by
 * Duration.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Sets the visual state of a scene object.
    /// </summary>
    public class VisualStateAction : SeqAction, IVisualStateUser
    {
        public string SceneObjectId { get; set; }
        public string VisualState { get; set; }
        public bool Force { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }

        public string GetSceneObjectId()
        {
            return SceneObjectId;
        }

        public string GetVisualState()
        {
            return VisualState;
        }
    }
}

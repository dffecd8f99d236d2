namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Attaches a scene object to another over TransitionDuration seconds.
    /// </summary>
    public class AttachTweenAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public string AttachmentId { get; set; }
        public float TransitionDuration { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}

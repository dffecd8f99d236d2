namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Attaches a scene object to another at once.
    /// </summary>
    public class AttachAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public string AttachmentId { get; set; }
    }
}

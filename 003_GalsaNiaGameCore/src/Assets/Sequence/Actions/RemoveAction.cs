namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Hides a scene object.
    /// </summary>
    public class RemoveAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public bool IgnoreSfx { get; set; }
    }
}

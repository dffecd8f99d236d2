namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Enables or disables a sub-object of a scene object.
    /// </summary>
    public class SubObjectAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public string SubObjectId { get; set; }
        public bool Enable { get; set; }
    }
}

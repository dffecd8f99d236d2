namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows a scene object.
    /// </summary>
    public class ShowAction : SeqAction
    {
        public string SceneObjectId { get; set; }
    }
}

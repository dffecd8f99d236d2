namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Places a character at the origin of an animation at once.
    /// </summary>
    public class PlaceAtAnimoAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public string AnimationName { get; set; }
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Brings a scene object up to its asset's state.
    /// </summary>
    public class RefreshAssetAction : SeqAction
    {
        public string SceneObjectId { get; set; }
    }
}

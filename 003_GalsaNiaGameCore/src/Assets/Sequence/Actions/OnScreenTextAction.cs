using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Shows a text on screen for Duration seconds, or for good when Persistent.
    /// </summary>
    public class OnScreenTextAction : SeqAction
    {
        public AssetReference Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public string TargetScreen { get; set; }
        public bool Persistent { get; set; }
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Target values of the dream effect.
    /// </summary>
    public class DreamFXParameters
    {
        public float Distortion { get; set; }
        public float Falloff { get; set; }
        public DreamEffectTexture Texture { get; set; }
    }
}

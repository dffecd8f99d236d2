namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// The distortion texture of the dream effect.
    /// </summary>
    public enum DreamEffectTexture
    {
        None,
        Vortex
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Target values of the depth of field effect.
    /// </summary>
    public class DepthOfFieldParameters
    {
        public float FocalLength { get; set; }
        public float FocalSize { get; set; }
        public float Aperture { get; set; }
    }
}

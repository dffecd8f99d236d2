/*
 * Carries the target focal length, focal size and aperture of a depth of field tween. Each
 * property reads and writes the matching member of one parameter object, so the three values
 * travel together.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Tweens the depth of field effect to the given parameters.
    /// </summary>
    public class DepthOfFieldFXAction : GenerateImageEffectSequenceAction
    {
        /// <summary>
        /// Created with the action, so the properties never meet a null object; the values stay
        /// zero unless set.
        /// </summary>
        protected DepthOfFieldParameters _depthOfFieldEffectParameters = new DepthOfFieldParameters();

        public float FocalLength
        {
            get { return _depthOfFieldEffectParameters.FocalLength; }
            set { _depthOfFieldEffectParameters.FocalLength = value; }
        }

        public float FocalSize
        {
            get { return _depthOfFieldEffectParameters.FocalSize; }
            set { _depthOfFieldEffectParameters.FocalSize = value; }
        }

        public float Aperture
        {
            get { return _depthOfFieldEffectParameters.Aperture; }
            set { _depthOfFieldEffectParameters.Aperture = value; }
        }
    }
}

/*
 * Carries the target distortion, falloff and texture of a dream effect tween. Each property
 * forwards to one parameter object, so the values stay together.
 */
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Tweens the dream effect to the given distortion, falloff and texture.
    /// </summary>
    public class DreamFXAction : GenerateImageEffectSequenceAction
    {
        /// <summary>
        /// Until set, distortion and falloff are zero and the texture is None, the enum's first
        /// member.
        /// </summary>
        protected DreamFXParameters _dreamEffectParameters = new DreamFXParameters();

        public float Distortion
        {
            get { return _dreamEffectParameters.Distortion; }
            set { _dreamEffectParameters.Distortion = value; }
        }

        public float Falloff
        {
            get { return _dreamEffectParameters.Falloff; }
            set { _dreamEffectParameters.Falloff = value; }
        }

        public DreamEffectTexture Texture
        {
            get { return _dreamEffectParameters.Texture; }
            set { _dreamEffectParameters.Texture = value; }
        }
    }
}

/*
 * Face controller whose speech source is wrapped in a SwearingSpeachProvider. When NoiseMaker is
 * set, its honk start and stop events switch the wrapper's fake talking on and off.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    [AddComponentMenu("GalsaNia/Character/Face Swearing")]
    public class SwearingFacialController : FacialController
    {
        public GameObject NoiseMaker;

        private SwearingSpeachProvider _decorator;

        public override void SetSpeechProvider(ISpeachProvider provider)
        {
            if (NoiseMaker != null)
            {
                var makerBehaviour = NoiseMaker.GetComponent<NoisemakerBehaviour>();
                makerBehaviour.HonkStateChanged += OnHonkStateChanged;
            }

            // The base controller reads from this wrapper, not from the given provider.
            _decorator = new SwearingSpeachProvider(provider);

            base.SetSpeechProvider(_decorator);
        }

        private void OnHonkStateChanged(bool active)
        {
            _decorator.FakeAudioLevel = active;
        }
    }
}

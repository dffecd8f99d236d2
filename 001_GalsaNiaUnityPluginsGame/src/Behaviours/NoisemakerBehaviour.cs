/*
 * Keeps the object at attachmentTransform and spins it 90° per second about its local up axis. It
 * switches between the "noise_loud" and "noise_normal" animations depending on whether Owner is
 * talking with an audio level above 0.05.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    internal class NoisemakerBehaviour : CharacterBehaviour
    {
        public Transform attachmentTransform;
        /// <summary>
        /// Tracks the current mode so that the cross-fade and HonkStateChanged fire only on a
        /// change, not every frame.
        /// </summary>
        private bool _honksActive;

        public delegate void HonkStateCallback(bool active);

        public event HonkStateCallback HonkStateChanged;

        public void Update()
        {
            // Without an Owner, the object neither follows, spins nor changes honk state.
            if (Owner == null)
                return;

            // position
            transform.position = attachmentTransform.position;

            transform.Rotate(Vector3.up, 90*Time.deltaTime, Space.Self);

            if (Owner.IsTalking && Owner.GetCurrentAudioLevel() > 0.05f)
            {
                EnableHonks();
            }
            else
            {
                DisableHonks();
            }
        }

        private void DisableHonks()
        {
            if (_honksActive)
            {
                animation.CrossFade("noise_normal");
                if (HonkStateChanged != null)
                    HonkStateChanged(false);

                _honksActive = false;
            }
        }

        private void EnableHonks()
        {
            if (!_honksActive)
            {
                animation.CrossFade("noise_loud");
                if (HonkStateChanged != null)
                    HonkStateChanged(true);
                _honksActive = true;
            }
        }
    }
}

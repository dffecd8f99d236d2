/*
 * Loops a movement clip on an audio source built from the sound manager's "DefaultStepSoundSource"
 * prefab. Each frame, it fades the volume and pitch up or down depending on whether the
 * RoboController reports walking. Setup runs inside SetComponent(SoundManager); before that,
 * Update returns at once.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [RequireComponent(typeof(RoboController))]
    public class RoboSoundController : MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
    {
        RoboController _controller;
        SoundManager _sndMgr;

        private AudioSource _audioSource;
        Vector3 _oldPosition;

        public AudioClip movementClip;
        public float maxVolume;

        public void SetComponent(SoundManager component)
        {
            _sndMgr = component;
            _controller = this.GetComponent<RoboController>();
            SetUp();
        }

        public void SetUp()
        {
            _audioSource = _sndMgr.InstantiateAudioSourcePrefab("DefaultStepSoundSource", gameObject).audio;
            // The loop starts silent and at low pitch, so it is heard only once walking begins.
            _audioSource.volume = 0;
            _audioSource.pitch = 0.9f;
            _audioSource.clip = movementClip;
            _audioSource.loop = true;
            _audioSource.Play();
            _oldPosition = transform.position;
        }

        public void Update()
        {
            if (_audioSource == null)
                return;

            if (_controller.IsWalking)
            {
                // turn sound up
                _audioSource.volume = Mathf.MoveTowards(_audioSource.volume, maxVolume * _sndMgr.GetEffectVolume(false), Time.deltaTime * 8);
                _audioSource.pitch = Mathf.MoveTowards(_audioSource.pitch, 1.0f, Time.deltaTime * 0.8f);
            }
            else
            {
                // turn sound down
                _audioSource.volume = Mathf.MoveTowards(_audioSource.volume, 0, Time.deltaTime * 4);
                _audioSource.pitch = Mathf.MoveTowards(_audioSource.pitch, 0.9f, Time.deltaTime * 0.4f);
            }
        }

    }
}

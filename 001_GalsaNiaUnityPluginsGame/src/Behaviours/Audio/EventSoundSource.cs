/*
 * EventSoundSource marks a named position in the scene for located event sounds. PlayAndDestroy
 * plays its AudioSource once and keeps the volume tied to the effect volume. It then destroys its
 * GameObject and reports success.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{

    [AddComponentMenu("Mosswood/Audio/Event Sound Source")]
    public class EventSoundSource : MonoBehaviour
    {
        /// <summary>
        /// Matched against EventSoundLocationed.location when a located sound looks for where to
        /// play.
        /// </summary>
        public string positionName; 
    }


    [RequireComponent(typeof(AudioSource))]
    public class PlayAndDestroy : MonoBehaviour
    {

        private float _baseVolume;
        private ApplicationComponents.SoundManager _mgr;

        private bool _includeGlobalFade = true;

        public void Play(float volume, ApplicationComponents.SoundManager mgr, ApplicationActionCompleteCallback onComplete = null, bool includeGlobalFade = true) {
            _baseVolume = volume;
            _mgr = mgr;
            _includeGlobalFade = includeGlobalFade;
            UpdateVolume();
            audio.Play();
            StartCoroutine(DestroyOnComplete(onComplete));
        }

        float _timer = 0;

        public System.Collections.IEnumerator DestroyOnComplete(ApplicationActionCompleteCallback onComplete = null) {

            // Adds up frame time until it reaches the clip length and refreshes the volume each
            // frame, so effect volume changes apply while the sound plays.
            while (_timer < audio.clip.length) {
                _timer += Time.deltaTime;
                yield return null;
                UpdateVolume();
            }
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so this callback still runs.
            if (onComplete != null) {
                onComplete.Invoke(ApplicationActionResult.Success);
            }
        }

        private void UpdateVolume() {
            audio.volume = _baseVolume * _mgr.GetEffectVolume(_includeGlobalFade);
        }

    }

}

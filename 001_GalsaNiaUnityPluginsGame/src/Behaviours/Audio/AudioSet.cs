/*
 * Plays clips picked at random from a weighted list on the attached AudioSource, one after
 * another, in the PlayLoop coroutine. SetComponent stores the SoundManager and applies the
 * serialized `running` flag through SetEnabeld, which starts or stops the loop. Each round waits
 * while the source is disabled and applies an optional random pause. It then picks a clip that
 * differs from the previous one, optionally draws a new base volume, and plays the clip. While the
 * clip plays, the volume is rescaled by the manager's effect volume.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [AddComponentMenu("GalsaNia/Audio/Sound Set")]
    [RequireComponent(typeof (AudioSource))]
    public class AudioSet : MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
    {
        /// <summary>
        /// `chance` is a relative weight, not a probability: weights 1 and 3 give 25% and 75% when
        /// neither clip was just played.
        /// </summary>
        [System.Serializable]
        public class AudioSetItem
        {
            public AudioClip clip;
            public float chance = 1f;
        }

        private SoundManager _manager = null;
        /// <summary>
        /// SetComponent uses the initial value to decide whether playback starts. An empty list
        /// leaves it unchanged.
        /// </summary>
        public bool running = true;
        public List<AudioSetItem> items = new List<AudioSetItem>();
        /// <summary>
        /// Read from the AudioSource in Awake. When randomVolume is enabled, it is replaced each
        /// round.
        /// </summary>
        private float _baseVolume = 0;
        public MinMaxEnabled randomVolume;
        public MinMaxEnabled replayBreak;

        /// <summary>
        /// PickClip skips this clip so the same clip is not played twice in a row.
        /// </summary>
        private AudioClip _lastClip = null;

        public void Awake()
        {
            // The coroutine decides when each clip starts, so Unity's own looping and autoplay are
            // turned off.
            audio.loop = false;
            audio.playOnAwake = false;
            _baseVolume = audio.volume;
        }

        public void SetComponent(SoundManager component)
        {
            _manager = component;
            SetEnabeld(running);
        }

        public void SetEnabeld(bool enabled)
        {
            if (enabled)
            {
                if(items.Count == 0)
                {
                    Debug.LogWarning("The SoundSet '" + this.gameObject.name + "' is empty!");
                    return;
                }

                // Started by name so that StopCoroutine("PlayLoop") can end it.
                StartCoroutine("PlayLoop");
                running = true;
            }
            else
            {
                audio.Stop();
                StopCoroutine("PlayLoop");
                running = false;
            }
        }

        private IEnumerator PlayLoop()
        {
            // Tests the Behaviour's own enabled flag, not `running`.
            while(enabled)
            {
                // check if sound parent still exists
                while (!audio.enabled)
                {
                    yield return new WaitForEndOfFrame();
                }

                if(replayBreak.enabeld)
                {
                    yield return new WaitForSeconds(replayBreak.GetRandomRange());
                }

                _lastClip = PickClip();

                if (randomVolume.enabeld)
                {
                    _baseVolume = randomVolume.GetRandomRange();
                }

                audio.clip = _lastClip;
                UpdateVolume();
                audio.Play();

                // Ends two fixed steps before the clip's length: with fixedDeltaTime 0.02 and a 3
                // s clip, it leaves once time reaches 2.96. The volume is refreshed each step, so
                // manager changes apply mid-clip.
                while (_lastClip != null && audio.isPlaying && audio.time + (Time.fixedDeltaTime * 2f) < _lastClip.length)
                {
                    yield return new WaitForFixedUpdate();
                    UpdateVolume();
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void UpdateVolume()
        {
            // Exception if it is controlled by a lateral fade component
            if(GetComponent<LateralFade>() == null)
            {
                // Example: base 0.8 times effect volume 0.5 gives 0.4.
                audio.volume = _baseVolume * _manager.GetEffectVolume(true);
            }
        }

        // Chooses a new clip to be played
        private AudioClip PickClip()
        {
            // A single item is returned even if it was just played.
            if(items.Count == 1)
            {
                return items[0].clip;
            }

            float totalChance = 0;
            foreach (AudioSetItem item in items)
            {
                if(item.clip != _lastClip)
                {
                    totalChance += item.chance;
                }
            }

            // Roulette pick: with A(1), B(3), C(2) and A last, the total is 5. r = 2 selects B
            // because 0 + 3 > 2. r = 4 passes B (sum 3) and selects C because 3 + 2 > 4.
            float r = Random.Range(0.0f, totalChance);

            float sum = 0;
            foreach(AudioSetItem item in items)
            {
                if (item.clip == _lastClip)
                {
                    continue;
                }

                if (sum + item.chance > r)
                {
                    return item.clip;
                }

                sum += item.chance;
            }

            // Reached when no item is selected, for example when every item's clip equals the last
            // clip.
            return null;
        }
    }
}

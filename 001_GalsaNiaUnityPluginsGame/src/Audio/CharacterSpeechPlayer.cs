/*
 * Plays one spoken line at a time on a single AudioSource. PlaySpeech cancels any current line,
 * stores the text, delay and callback, and requests the clip from the ResourceManager.
 * OnSpeechLoaded starts playback only if the loaded file still belongs to the current text;
 * otherwise it releases the clip. Update, driven each frame, counts time while the clip plays,
 * then counts down the delay and completes with Success. CancelSpeech completes with Canceled.
 * When no clip exists, a silent dummy clip plays with an extra delay based on text length.
 */
using System;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    public class CharacterSpeechPlayer
    {
        /// <summary>
        /// Besides naming the dummy resource, this name makes UnloadClip skip the dummy clip so it
        /// is never released.
        /// </summary>
        const string DUMMY_CLIPNAME = "dummy_speech";

        private AudioSource _source;

        private SoundManager _sndMgr;
        private ResourceManager _resMgr;

        private SpokenTextAsset _currentText;
        private ApplicationActionCompleteCallback _currentCallback;

        private float _currentDelay;
        private bool _paused;
        /// <summary>
        /// True from PlaySpeech until a matching clip arrives; Update does nothing meanwhile.
        /// </summary>
        private bool _loading;

        private bool _isDummyPlayback;
        private bool _isBackgroundSpeech;
        /// <summary>
        /// Seconds of real clip playback counted by Update; CompleteSpeech resets it to zero.
        /// </summary>
        private float _timer;

        public bool IsBackgroundSpeech { get { return _isBackgroundSpeech; } }

        public CharacterSpeechPlayer(AudioSource source, SoundManager sndMgr, ResourceManager resMgr)
        {
            _source = source;
            _sndMgr = sndMgr;
            _resMgr = resMgr;
        }

        public void Pause()
        {
            _paused = true;
            _source.Pause();
        }

        public void Resume()
        {
            _paused = false;
            _source.Play();
        }

        /// <summary>
        /// With no argument, it reports whether any line is active. With an argument, it reports
        /// whether that asset is the current one.
        /// </summary>
        public bool IsSpeaking(SpokenTextAsset text = null)
        {
            if (text == null)
                return _currentText != null;
            else
                return _currentText == text;
        }

        public void CancelSpeech()
        {
            CompleteSpeech(ApplicationActionResult.Canceled);
        }

        public void PlaySpeech(SpokenTextAsset text, float delay, bool backgoundSpeech, ApplicationActionCompleteCallback onComplete)
        {
            // Cancelling first fires the previous line's callback with Canceled, before the new
            // line's state is stored.
            if (IsSpeaking())
                CancelSpeech();

            _currentText = text;
            _currentCallback = onComplete;
            _currentDelay = delay;
            _isBackgroundSpeech = backgoundSpeech;

            _loading = true;

            // load the speech
            _resMgr.GetSpeech(GetSpeechFileId(text), OnSpeechLoaded);
        }

        private void OnSpeechLoaded(string fileId, AudioClip clip)
        {
            // This guards against late loads. If the line was cancelled or replaced since the
            // request, _currentText is null or maps to another file id, and the clip is released
            // instead of played.
            var playable = (null != _currentText && fileId == GetSpeechFileId(_currentText));

            if (playable)
            {
                if (clip == null)
                {
                    clip = SetDummyPlayback();
                    // The warning appears only when the text named an explicit speech file; texts
                    // that fall back to their Id stay silent.
                    if (string.IsNullOrEmpty(_currentText.SpeechFileId) == false)
                    {
                        Debug.LogWarning("Missing Speech: " + _currentText.SpeechFileId);
                    }
                }

                _source.clip = clip;
                _source.volume = GetVolume();
                _source.Play();
                _loading = false;
            }
            else
            {
                // unload clip
                UnloadClip(clip);
            }
        }

        private float GetVolume()
        {
            // The dummy clip plays muted. A real clip starts at foreground speech volume, and
            // Update then switches to the background-aware volume.
            return _isDummyPlayback ? 0 : _sndMgr.GetSpeechVolume(false);
        }

        private AudioClip SetDummyPlayback()
        {
            var dummyClip = _resMgr.GetResource<AudioClip>(DUMMY_CLIPNAME);
            _isDummyPlayback = true;
            // The extra wait is the larger of 0.05 s per character and 2 s. A 100-character text
            // adds 5 s; a 20-character text gives 1 s, so 2 s is added.
            _currentDelay += Math.Max(_currentText.Content.Length * 0.05f, 2);
            return dummyClip;
        }

        private void UnloadClip(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            if (clip.name == DUMMY_CLIPNAME)
            {
                return;
            }
            _resMgr.UnloadResource(clip);
        }

        public void Update()
        {
            // don't do anything if we are paused
            if (_paused)
            {
                // While paused, neither the playback timer nor the trailing delay advances.
                return;
            }

            // we don't have no speech to manage...
            if (!IsSpeaking())
            {
                return;
            }

            // still loading...
            if (_loading)
            {
                return;
            }

            // Playback has two phases. While a real clip has not yet run its length, time
            // accumulates and volume is refreshed; afterwards, the delay counts down. A dummy clip
            // skips straight to the countdown. For a 3 s clip with a 0.5 s delay, completion comes
            // about 3.5 s after playback starts.
            if (!_isDummyPlayback && _timer <= _source.clip.length)
            {
                _timer += Time.deltaTime;
                _source.volume = _sndMgr.GetSpeechVolume(_isBackgroundSpeech);
            }
            else
            {
                _currentDelay -= Time.deltaTime;
                if (_currentDelay <= 0)
                {
                    CompleteSpeech(ApplicationActionResult.Success);
                }
            }
        }

        /// <summary>
        /// The state is cleared before the callback runs, so the callback can start the next line.
        /// _loading is not reset here.
        /// </summary>
        private void CompleteSpeech(ApplicationActionResult result)
        {
            // Playback is stopped and the clip released before the state is cleared, so the source
            // never keeps a released clip.
            _source.Stop();
            _timer = 0;

            // give up the handle of the clip
            UnloadClip(_source.clip);
            _source.clip = null;

            var callback = _currentCallback;
            _currentCallback = null;
            _currentText = null;
            _currentDelay = 0;
            _isDummyPlayback = false;

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// An empty or null SpeechFileId falls back to the text's Id, both when loading and when
        /// matching the loaded result.
        /// </summary>
        private string GetSpeechFileId(SpokenTextAsset text)
        {
            if (string.IsNullOrEmpty(text.SpeechFileId) == false)
            {
                return text.SpeechFileId;
            }
            else
            {
                return text.Id;
            }
        }

    }
}

/*
 * Adapts one AudioSource to IMedia: Init sets its clip from the Resources path given at
 * construction, and the playback calls and isPlaying pass straight to that source.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
	internal class DefaultAudio : IMedia
    {
        private string _resouce;
        private AudioSource _audio;

        public DefaultAudio(AudioSource audio, string resouce)
        {
            _resouce = resouce;
            _audio = audio;
        }

        public void Init()
        {
            // The clip becomes null if nothing loads at that path or the loaded asset is not an
            // AudioClip.
            _audio.clip = Resources.Load(_resouce) as AudioClip;
        }

        public void Play()
        {
            _audio.Play();
        }

        public void Pause()
        {
            _audio.Pause();
        }

        public void Stop()
        {
            _audio.Stop();
        }

        public bool isPlaying
        {
            get { return _audio.isPlaying; }
        }
    }
}

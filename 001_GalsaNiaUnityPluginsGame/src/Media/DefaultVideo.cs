using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
    /// <summary>
    /// Handles the playback of an non-realtime rendered video file.
    /// As Android supports only a limit of one source,
    /// it is required to play an audio track which mapped as a default audio clip.
    /// Each default audio track defines the final length of the trailer.
    /// </summary>
    public class DefaultVideo : IMedia
    {
        private string _resource;
        private AudioSource _audio;

        /// <summary>
        /// Constructor of an DefaultVideo.
        /// </summary>
        /// <param name="resource">The game-related path of the video file.</param>
        /// <param name="audio">The AudioSource to play the video at.</param>
        public DefaultVideo(string resource, AudioSource audio)
        {
            _resource = resource;
            _audio = audio;
        }

        /// <see cref="IMedia.Init"/>
        public void Init()
        {
            //not needed
        }

        /// <see cref="IMedia.Play"/>
        public void Play()
        {
            // The audio track serves as the video's timeline and sets its length.
            _audio.Play();
        }

        /// <see cref="IMedia.Pause"/>
        public void Pause()
        {
            _audio.Pause();
        }

        /// <see cref="IMedia.Stop"/>
        public void Stop()
        {
            _audio.Stop();
        }

        /// <see cref="IMedia.isPlaying"/>
        public bool isPlaying
        {
            // Always reports playing regardless of the audio state, so a MediaPlayer holding this
            // item always reports playing.
            get { return true; }
        }

        /// <see cref="IMedia.Texture"/>
        public Texture Texture
        {
            get { return null; }
        }
    }
}

using System;
using System.IO;

using UnityEngine;
using static UnityEngine.Object;

using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Media
{
    /// <summary>
    /// A base class for video players on production.
    /// </summary>
    [RequireApplicationComponent(typeof(ApplicationComponents.Config))]
    public abstract class AbstractVideoPlayer : AbstractApplicationComponent
    {
        /// <summary>
        /// The Canves where texture will be shown.
        /// </summary>
        public abstract Texture Canves { get; }

        /// <summary>
        /// A GuiSprite of the screen. Approximately the screens dimensions.
        /// </summary>
        protected GuiSprite _screen;
        
        /// <summary>
        /// A subtitle player.
        /// </summary>
        private SubtitlePlayer _subtitle = new SubtitlePlayer();

        /// <summary>
        /// The AudioSource with some so sound.
        /// </summary>
        protected AudioSource _speech;
        /// <summary>
        /// Loaded lazily by LoadSpeechFromBundle and kept so Unload can release it and drop its
        /// reference count.
        /// </summary>
        private AssetBundle _speechBundle;

        /// <summary>
        /// The AudioSource with some sfx sound.
        /// </summary>
        private AudioSource _sfx;
        /// <summary>
        /// Loaded lazily by LoadSfxFromBundle; stays null when the chapter has no Sfx bundle file.
        /// </summary>
        private AssetBundle _sfxBundle;

        /// <summary>
        /// A resource which will be loaded to play it.
        /// </summary>
        protected string _resource;

        /// <summary>
        /// Full chapter video path of the resource, without extension; the subtitle file name is
        /// derived from it.
        /// </summary>
        protected string _path;

        /// <summary>
        /// A callback which will be fired when the trailer comes to an end.
        /// </summary>
        private ApplicationActionCompleteCallback _onComplete;

        /// <summary>
        /// A timeout for the autoplay in ordser to ensure an unload, if something went wance wrong.
        /// </summary>
        private int _unloadDelay = -1;

        /// <summary>
        /// Wheter the system AudioListeners was enabled and we do not need to reactivate it.
        /// </summary>
        private bool _alWasActive;

        /// <summary>
        /// Constructor of Video player.
        /// </summary>
        /// <param name="application"> A reference to the Application</param>
        public AbstractVideoPlayer(AbstractGameApplication application)
            :base(application)
        {}

        /// <see cref="IApplicationComponent.Init"/>
        public override void Init()
        {
            base.Init();

            // The screen sprite is created once here and reused for every playback; Play attaches
            // it and Unload detaches it.
            _screen = new GuiSprite("Video/Screen");
            _screen.HAnchor = GUI.Container.HorizontalAlignment.Center;
            _screen.HOrigin = GUI.Container.HorizontalAlignment.Center;
            _screen.VAnchor = GUI.Container.VerticalAlignment.Center;
            _screen.VOrigin = GUI.Container.VerticalAlignment.Center;
            _screen.ZDepth = 300;
            _screen.Visible = true;

            UpdateBackgroundSize();
        }

        /// <see cref="IApplicationComponent.OnScreenResolutionChanged"/>
        public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution)
        {
        }

        /// <summary>
        /// Updates the background's source region in order to match to the screen dimensions.
        /// </summary>
        private void UpdateBackgroundSize()
        {
        }

        /// <summary>
        /// Loads the further resource for playback.
        /// </summary>
        /// <param name="resouce"> The resource path.</param>
        /// <returns> The system's result.</returns>
        public virtual bool Load(string resouce)
        {
            // Reset before anything else so Unload only disables the GUI listener when this load
            // was the one to enable it.
            _alWasActive = false;
            _resource = resouce;
            // Example: resource "intro" resolves to "<chapter video path>/intro", and subtitles
            // are then read from "<chapter video path>/intro.txt".
            _path = Path.Combine( PathUtil.GetChapterVideoPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()), _resource);

            _speech = Application.SoundManager.CreateAudioSource();
			if (_speech != null)
			{
				_speech.volume = Application.Config.Data.SpeachVolume;
				_speech.clip = LoadSpeechFromBundle<AudioClip>(_resource);
			}

            _sfx = Application.SoundManager.CreateAudioSource();
			if (_sfx != null)
			{
				// The effect track uses the speech volume setting as well.
				_sfx.volume = Application.Config.Data.SpeachVolume;
				_sfx.clip = LoadSfxFromBundle<AudioClip>(_resource);
			}

            // Cameras are switched off for the playback and switched back on by Unload.
            Application.CameraManager.DeactivateActiveCameras();

            // With the cameras off, the GUI camera's listener is the one that must hear the audio;
            // its prior state is stored so Unload can restore it.
            _alWasActive = Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled;
            if (!_alWasActive)
            {
                Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = true;
            }

            // Load subtitles
            var file = Subtitles;
            if (file != null)
            {
                // The reader is closed right after parsing, so entries are held in memory for the
                // whole playback.
                _subtitle.Load(file);
                file.Close();    
            }

            // Success depends only on the speech clip; a missing Sfx bundle or missing subtitles
            // do not fail the load.
            return (_speech != null && _speech.clip != null);
        }

        /// <summary>
        /// Triggers the playback.
        /// </summary>
        public virtual void Play()
        {
            if (_speech != null && _speech.clip != null)
            {
                _speech.Play();
            }
            
            if (_sfx != null && _sfx.clip != null)
            {
                _sfx.Play();
            }
            
            // The screen is only shown when the subclass supplies a texture; with no texture the
            // playback is audio and subtitles only.
            if (Canves != null)
            {
                _screen.Parent = Application.GuiSystem.Screen;
                
                Debug.Log(string.Format("### set screen to {0}x{1}", _screen.Width, _screen.Height));
                _screen.SourceRegion = new Rect(0, 0, 0, 0);
                _screen.TextureAtlas = Canves;
            
                Application.Cursor.Disable();
            }
        }

        /// <summary>
        /// Pauses the playback.
        /// </summary>
        public virtual void Pause()
        {
            if (_speech != null && _speech.clip != null)
            {
                _speech.Pause();
            }
            
            if (_sfx != null && _sfx.clip != null)
            {
                _sfx.Pause();
            }
        }

        /// <summary>
        /// Restarts paused clips; AudioSource.Play continues from the paused position.
        /// </summary>
        public virtual void Resume()
        {
            if (_speech != null && _speech.clip != null)
            {
                _speech.Play();
            }

            if (_sfx != null && _sfx.clip != null)
            {
                _sfx.Play();
            }
        }

        /// <summary>
        /// Stops the playback.
        /// </summary>
        public virtual void Stop()
        {
            if (_speech != null && _speech.clip != null)
            {
                _speech.Stop();
            }
            
            if (_sfx != null && _sfx.clip != null)
            {
                _sfx.Stop();
            }
        }

        /// <summary>
        /// Gets wheter the video is playing.
        /// </summary>
        /// <returns> True if the video is playing.</returns>
        public virtual bool IsPlaying()
        {
            return ((_speech != null ? _speech.isPlaying : false) || (_sfx != null ? _sfx.isPlaying : false));
        }

        /// <summary>
        /// Stops the playback and discards all resources.
        /// </summary>
        /// <returns> The system's result.</returns>
        public virtual bool Unload()
        {
            // Undoes the Load and Play side effects in reverse: cursor, audio listener, cameras,
            // then the screen.
            Application.Cursor.Enable();
            if (!_alWasActive)
            {
                Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = false;
            }
            Application.CameraManager.ActivateDeactivatedCameras();
            
            _screen.Parent = null;
            _resource = null;
            // Cleared so a leftover countdown from a failed AutoPlay cannot fire a second Unload.
            _unloadDelay = -1;

            // Sampled before Stop so the callback below can tell a cancel from a natural end.
            bool isplaing = IsPlaying();

            if (IsPlaying())
            {
                Stop();
            }

            // Bundle might be null if the wole asset path doesn't exist.
            if (_speechBundle != null)
            {
                ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), _speechBundle.name);
                // Passing true also unloads the clips that were loaded from the bundle, so the
                // sources are stopped first.
                _speechBundle.Unload(true);
            }
            
            // Bundle might be null if the wole asset path doesn't exist.
            if (_sfxBundle != null)
            {
                ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), _sfxBundle.name);
                _sfxBundle.Unload(true);
            }
            _speechBundle = null;
            _sfxBundle = null;

			_subtitle.Unload();

            if (_speech != null)
            {
                // Only the AudioSource components are destroyed; their clips were released with
                // the bundles.
                DestroyImmediate(_speech);
            }
            
            if (_sfx != null)
            {
                DestroyImmediate(_sfx);
            }

            // Copy and null the callback
            if (_onComplete != null)
            {
                // Copied because the callback may start a new AutoPlay that replaces _onComplete;
                // only a callback left unchanged is cleared.
                ApplicationActionCompleteCallback onCompleteCopy = _onComplete;
                if (isplaing)
                {
                    // This means, on unload while playback the video has been canceled.
                    onCompleteCopy(ApplicationActionResult.Canceled);
                }
                else
                {
                    // This means, on unload end of playback the video has been seccussfully finished.
                    onCompleteCopy(ApplicationActionResult.Success);
                }
                
                if (onCompleteCopy == _onComplete)
                {
                    _onComplete = null;
                }
            }

            return true;
        }
        
        /// <see cref="IApplicationComponent.OnUpdate"/>
        public override void OnUpdate()
        {
			// Subtitles are advanced before the auto-unload check, so the last frame of playback
			// still updates the current line.
			UpdateSubtitle();
            UpdateAutoUnload();
        }

        /// <summary>
        /// Check if autoplay is finished. If not still running.
        /// </summary>
        private void UpdateAutoUnload()
        {
            // Auto-unload is only active for AutoPlay, which is the only path that sets a
            // callback.
            if (_onComplete == null)
            {
                return;
            }

            if (IsPlaying())
            {
                return;
            }

            // After a failed load the delay is 1, so Unload runs on the second idle update; after
            // a normal playback it is -1 and Unload runs on the first update with no audio
            // playing.
            if (_unloadDelay-- > 0)
            {
                return;
            }

            Unload();
        }

		protected void UpdateSubtitle()
		{
			if (!IsPlaying())
			{
				return;
			}

			// The speech clip position is the clock when it exists; otherwise frame time is
			// summed, which drifts from the audio during pauses and hitches.
			if (_speech != null && _speech.clip != null)
			{
				_subtitle.SetTime(_speech.time);
			}
			else
			{
				_subtitle.AddTime(Time.deltaTime);
			}
		}
        
        /// <summary>
        /// Loads and plays the trailer for demo purpose.
        /// Disables all cameras and images to ensure fullscreen. 
        /// Will unlead automatically and reverts disabled components.
        /// </summary>
        /// <param name="resource"> The resource to play. </param>
        /// <param name="onComplete"> A callback which will be fired when the trailer comes to an end </param>
        public virtual void AutoPlay(string resource, ApplicationActionCompleteCallback onComplete)
        {
            _onComplete = onComplete;
            // When the load fails nothing is played and the short delay lets UpdateAutoUnload
            // report Success through Unload.
            if (Load(resource))
            {
                Play();
            }
            else
            {
                _unloadDelay = 1;
            }
        }

        /// <summary>
        /// Gets an asset bundle (resource) from the game's wav bundle.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="id">Resource id.</param>
        /// <returns>A Resource.</returns>
        T LoadSpeechFromBundle<T>(string id) where T : UnityEngine.Object
        {
            if (_speechBundle == null)
            {
                // Speech bundles live under the chapter's video audio path, named "<id>.data", and
                // hold an asset called <id>.
                var mp3Bundle = Path.Combine(PathUtil.GetChapterVideoAudioPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()),
                                             string.Format("{0}.data", id));
                // A missing file leaves the bundle null and the clip null; no exception is thrown.
                if (File.Exists(mp3Bundle))
                {
                    _speechBundle = AssetBundle.CreateFromFile(mp3Bundle);
                    // The file path is used as the bundle name, and that name is the key Unload
                    // removes from ReferenceCounter.
                    if (_speechBundle != null) _speechBundle.name = mp3Bundle;
                }
            }

            if (_speechBundle != null)
            {
                return _speechBundle.Load(id, typeof(T)) as T;
            }

            return null;
        }

        /// <summary>
        /// Gets an asset bundle (resource) from the game's wav bundle.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="id">Resource id.</param>
        /// <returns>A Resource.</returns>
        T LoadSfxFromBundle<T>(string id) where T : UnityEngine.Object
        {
            if (_sfxBundle == null)
            {
                // Sfx bundles sit in the chapter video path itself, named "<id>Sfx.data", and hold
                // an asset called "<id>Sfx".
                var mp3Bundle = Path.Combine(PathUtil.GetChapterVideoPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()),
                                             string.Format("{0}Sfx.data", id));
                if (File.Exists(mp3Bundle))
                {
                    _sfxBundle = AssetBundle.CreateFromFile(mp3Bundle);
                    _sfxBundle.name = mp3Bundle;
                }
            }

            if (_sfxBundle != null)
            {
                return _sfxBundle.Load(string.Format("{0}Sfx", id), typeof(T)) as T;
            }

            return null;
        }

        /// <summary>
        /// Gets a reader for the subtitle file, or null if there is none.
        /// </summary>
        private StreamReader Subtitles
        {
            get
            {
                // Each get opens a new file handle; the caller owns it and must close it.
                string subtitle = string.Format("{0}.txt", _path);
                Debug.Log("loading subtitles from: " + subtitle);
                if (File.Exists(subtitle))
                {
                    var file = File.Open(subtitle, FileMode.Open, FileAccess.Read);
                    return new StreamReader(file);
                }
                return null;
            }
        }
    
        /// <summary>
        /// Internal and private
        /// Handling, if the mouse is clicked, and skips the trailer.
        /// Will ignore the loading event and the buffering.
        /// </summary>
        /// <param name="action">An action. In this case mouse click.</param>
        /// <param name="handled">The system's result.</param>
        /// <returns>The systen's result.</returns>
        bool OnInputActionActivated(InputAction action, bool handled)
        {
            // A click only skips while audio plays; the input is reported as handled either way.
            if (IsPlaying())
            {
                Unload();
            }
            return true;
        }
    }
}

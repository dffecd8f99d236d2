/*
 * Wii U variant that routes every AudioSource either to a main speaker (TV or gamepad) or to no
 * output. A screen-switch input swaps the main and secondary speakers. Output is silenced while in
 * the Loading state. A coroutine also cuts all output HealthDuration seconds after the last
 * enable, waits 5 s and restores it. Each place that creates or registers a source applies the
 * current routing based on _enabled.
 */
using System.Collections;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using static UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    public class WiiUSoundManager : SoundManager
    {
        private WiiUGameApplication _application;
        /// <summary>
        /// Time.time of the last successful EnableAudio. The health loop measures its interval from
        /// here.
        /// </summary>
        private float _lastTimeEnabled;
        /// <summary>
        /// Starts false, so Init routes the music source to no speaker until EnableAudio first
        /// runs.
        /// </summary>
        private bool _enabled;

		private WiiUAudioOutputDevice _mainSpeaker;
		private WiiUAudioOutputDevice _secondarySpeaker;
        /// <summary>
        /// Set while in Loading; EnableAudio does nothing while it is true.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// In seconds, since it is compared with Time.time and passed to WaitForSeconds. The
        /// constructor sets it to 420.
        /// </summary>
        public int HealthDuration { get; private set; }

        public WiiUSoundManager(WiiUGameApplication application) 
            : base(application)
        {
            _application = application;
            HealthDuration = 420;
        }

        /// <summary>
        /// Registers the screen-switch input, makes the TV the main speaker, applies routing to the
        /// music source and starts the health loop.
        /// </summary>
        public override void Init()
        {
            base.Init();

            Application.InputManager.RegisterAction(InputAction.SwitchScreensAction, SwitchScreens, 50);
			_mainSpeaker = WiiUAudioOutputDevice.TVSpeaker;
			_secondarySpeaker = WiiUAudioOutputDevice.GamepadSpeaker;

            if (_enabled)
                WiiUAudio.EnableOutputForAudioSource(_musicSource, _mainSpeaker);
            else
                WiiUAudio.DisableOutputForAudioSource(_musicSource, _mainSpeaker | _secondarySpeaker);

            _application.RunAsync(AudioHealthLoop());
        }

        /// <summary>
        /// The flag is cleared before EnableAudio because EnableAudio refuses to run while loading.
        /// </summary>
        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            base.OnApplicationStateChanged(oldState, newState);
            if (newState == ApplicationState.Loading && oldState != ApplicationState.Loading)
            {
                DisableAudio();
                _loading = true;
            }
            else if (newState != ApplicationState.Loading && oldState == ApplicationState.Loading)
            {
                _loading = false;
                EnableAudio();
            }
        }

        /// <summary>
        /// Acts only on Pressed. Disabling first and re-enabling afterwards moves every source to
        /// the new main speaker. During loading, the swap takes effect when Loading ends.
        /// </summary>
        public bool SwitchScreens(InputAction type, InputManager.InputState state, bool handled)
        {
            if (state == InputManager.InputState.Pressed)
            {
                DisableAudio();
				if (_mainSpeaker == WiiUAudioOutputDevice.TVSpeaker)
				{
					_mainSpeaker = WiiUAudioOutputDevice.GamepadSpeaker;
					_secondarySpeaker = WiiUAudioOutputDevice.TVSpeaker;
				}
				else
				{
					_mainSpeaker = WiiUAudioOutputDevice.TVSpeaker;
					_secondarySpeaker = WiiUAudioOutputDevice.GamepadSpeaker;
				}
                EnableAudio();
            }
            return false;
        }

        /// <summary>
        /// The inner loop waits only for the remaining time and then checks again, since an
        /// EnableAudio during the wait moves _lastTimeEnabled. Example: last enabled at 100 and
        /// checked at 300 means a wait of 420 − 200 = 220 s; at 520 the difference is 420 and the
        /// loop exits.
        /// </summary>
        private IEnumerator AudioHealthLoop()
        {
            while (true)
            {
                while (Time.time - _lastTimeEnabled < HealthDuration)
                {
                    yield return new WaitForSeconds(HealthDuration - (Time.time - _lastTimeEnabled));
                }
                DisableAudio();
                yield return new WaitForSeconds(5f);
                EnableAudio();
            }
        }

        /// <summary>
        /// Removes both speakers and routes to NoOutput for every AudioSource returned by
        /// FindObjectsOfType.
        /// </summary>
        private void DisableAudio()
        {
            Debug.Log("[Sound] restarting Gamepad Speaker ...");
            _enabled = false;
            foreach (AudioSource source in FindObjectsOfType<AudioSource>())
            {
				WiiUAudio.DisableOutputForAudioSource(source, _mainSpeaker | _secondarySpeaker);
				WiiUAudio.EnableOutputForAudioSource(source, WiiUAudioOutputDevice.NoOutput);
            }
        }

        /// <summary>
        /// Guarded so that it only acts when audio is disabled and not loading. It resets the
        /// health timer, routes every source to the main speaker and clears secondary and NoOutput
        /// routing.
        /// </summary>
        private void EnableAudio()
        {
            if (!_enabled && !_loading)
            {
                _lastTimeEnabled = Time.time;
                Debug.Log("[Sound] ... done");
                foreach (AudioSource source in FindObjectsOfType<AudioSource>())
                {
					WiiUAudio.EnableOutputForAudioSource(source, _mainSpeaker);
					WiiUAudio.DisableOutputForAudioSource(source, _secondarySpeaker | WiiUAudioOutputDevice.NoOutput);
                }
                _enabled = true;
            }
        }

        /// <summary>
        /// New sources get the current routing before they are returned.
        /// </summary>
        public override AudioSource CreateAudioSource()
        {
            AudioSource audioSource = base.CreateAudioSource();
            if (_enabled)
				WiiUAudio.EnableOutputForAudioSource(audioSource, _mainSpeaker);
            else
				WiiUAudio.DisableOutputForAudioSource(audioSource, _mainSpeaker | _secondarySpeaker);
            return audioSource;
        }

        /// <summary>
        /// Same checks as the base version, with routing applied to the speech source before the
        /// player is stored.
        /// </summary>
        protected override bool CreateCharacterSpeechPlayer(string characterId)
        {
            AudioSource speakingSource = null;
            var character = Application.SceneManager.GetCharacter(characterId);
            if (character == null)
            {
                Debug.LogWarning("Speaking character '" + characterId + "' is missing in scene!");
                return false;
            }
            speakingSource = character.GetSpeechSource();
            if (speakingSource == null)
            {
                Debug.LogWarning("Speaking Character '" + characterId + "' has no focus target!");
                return false;
            }
			if (_enabled)
				WiiUAudio.EnableOutputForAudioSource(speakingSource, _mainSpeaker);
			else
				WiiUAudio.DisableOutputForAudioSource(speakingSource, _mainSpeaker | _secondarySpeaker);
            _speakers.Add(characterId, new CharacterSpeechPlayer(speakingSource, this, Application.ResourceManager));
            return true;
        }

        /// <summary>
        /// Mirrors the base scene setup and routes each registered SoundEffect source according to
        /// _enabled.
        /// </summary>
        public override void OnSceneChanged(SceneChangeRequest request)
        {
            _sfxCollection = FindObjectOfType<SfxCollection>();
            if (Application.SceneManager.CurrentSceneSettings != null &&
                Application.SceneManager.CurrentSceneSettings.MuteSpeech)
            {
                _speechFactor = 0f;
            }
            else
            {
                _speechFactor = 1f;
            }

            this.SetComponentBehaviours<SoundManager>(this);

            _eventSoundAssets.Clear();

            foreach (GameObject obj in GameObject.FindGameObjectsWithTag("SoundEffect"))
            {
                if (RecursiveCheckEnabled(obj))
                {
                    foreach (AudioSource source in obj.GetComponents<AudioSource>())
                    {
                        SoundItem item = new SoundItem(this, source);
                        _currentEffects.Add(item);
                        if (_enabled)
							WiiUAudio.EnableOutputForAudioSource(source, _mainSpeaker);
                        else
							WiiUAudio.DisableOutputForAudioSource(source, _mainSpeaker | _secondarySpeaker);
                        if (source.enabled)
                        {
                            Debug.LogWarning("SoundEffect was enabled in Scene. Please disable to ensure smooth scene change!", source);
                            item.Disable();
                        }
                    }
                }
            }
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag("DynamicSoundEffect"))
            {
                if (obj.audio != null)
                {
                    _currentDynamicEffects.Add(new SoundItem(this, obj.audio));
                }
            }
            
            RequestSceneMusic();
        }

        /// <summary>
        /// Same as the base, plus routing for the instantiated object's AudioSource when it has
        /// one.
        /// </summary>
        public override GameObject InstantiateAudioSourcePrefab(string name = "DefaultAudioSource", GameObject parent = null)
        {
            GameObject soundSourcePrefab = Application.ResourceManager.GetPrefab("Audio/" + name);
            GameObject audioGameObject = Instantiate(soundSourcePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (parent != null)
            {
                audioGameObject.transform.parent = parent.transform;
                audioGameObject.transform.localPosition = Vector3.zero;
                audioGameObject.transform.localRotation = Quaternion.identity;
            }
            if (audioGameObject.audio != null)
            {
                if (_enabled)
					WiiUAudio.EnableOutputForAudioSource(audioGameObject.audio, _mainSpeaker);
                else
					WiiUAudio.DisableOutputForAudioSource(audioGameObject.audio, _mainSpeaker | _secondarySpeaker);
            }
            return audioGameObject;
        }
    }
}

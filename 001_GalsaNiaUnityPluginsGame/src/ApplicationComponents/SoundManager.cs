/*
 * Coordinates all game audio: music through a MusicPlayer, per-character speech players, scene
 * sound effects and one-shot event sounds. Every volume is the config value times a per-context
 * factor times a static modifier, and effects and speech can also be multiplied by a shared global
 * fade. The application calls the component hooks in a fixed cycle: Init, config changes, then per
 * scene OnSceneChangeRequested, OnSceneChange, OnSceneChanged and OnSceneChangeComplete, plus
 * state changes. OnUpdate advances speech ducking, music, single-source fades and the global fade
 * every frame. _music exists only after Init; EnableMusic, DisableMusic and SetMusicPitch check
 * for null, but other music calls do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Audio.EventSounds;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using static UnityEngine.Object;
using LogType = UnityEngine.LogType;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	[RequireApplicationComponent(typeof(Config))]
	public class SoundManager : AbstractApplicationComponent
	{
		/// <summary>
		/// Public static modifiers applied on every volume read. With config music volume 1 and
		/// factor 1, the music volume is 0.55.
		/// </summary>
		public static float MUSIC_VOLUME_MOD = 0.55f;
		public static float EFFECT_VOLUME_MOD = 1f;
		public static float SPEECH_VOLUME_MOD = 1f;
		/// <summary>
		/// Cleared on every scene change and again in OnSceneChanged.
		/// </summary>
		protected List<SoundAsset> _eventSoundAssets = new List<SoundAsset>();
		/// <summary>
		/// Single-source fades created by Fade. OnUpdate removes each one once its AddTime returns
		/// true.
		/// </summary>
		private HashSet<VolumeFade> _pendingFades = new HashSet<VolumeFade>();
		/// <summary>
		/// Shared multiplier that starts at 1. Callers apply it to effect and speech volumes when
		/// they pass includeGlobalFade. Scene fades and speech ducking move it.
		/// </summary>
		private GlobalFade _globalFade = new GlobalFade(1f);
		/// <summary>
		/// The three factors are reset to 1 on every game-context change. _speechFactor is also set
		/// to 0 in scenes whose settings mute speech.
		/// </summary>
		protected float _speechFactor = 1f;
		protected float _effectFactor = 1f;
		protected float _musicFactor = 1f;
		protected bool _musicEnabled = true;
		private MusicPlayer _music;
		/// <summary>
		/// Keyed by the speaker's asset id. Entries are created lazily by PlaySpokenText and
		/// dropped on every scene change.
		/// </summary>
		protected Dictionary<String, CharacterSpeechPlayer> _speakers;
		private GameObject _audioGameObject;
		protected AudioSource _musicSource;
		protected List<SoundItem> _currentEffects = new List<SoundItem>();
		protected List<SoundItem> _currentDynamicEffects = new List<SoundItem>();
		protected SfxCollection _sfxCollection;
		/// <summary>
		/// Seconds accumulated since foreground speech stopped while audio is ducked.
		/// </summary>
		private float _speechDampDelay;
		private bool _isSpeechDamped;

		#region initialization
		/// <summary>
		/// The music source lives on its own GameObject under the application's generated object.
		/// DontDestroyOnLoad keeps it alive across scene loads. CreateAudioSource adds further
		/// sources to this same object.
		/// </summary>
		public SoundManager(AbstractGameApplication application) : base(application)
		{
			_audioGameObject = new GameObject("music_source");
			_audioGameObject.transform.parent = Application.GeneratedGameObject.transform;
			DontDestroyOnLoad(_audioGameObject);
			_musicSource = _audioGameObject.AddComponent<AudioSource>();

			_speakers = new Dictionary<string, CharacterSpeechPlayer>();
		}

		public override void Init()
		{
			_music = new MusicPlayer(this, _musicSource);
			base.Init();
		}

		/// <summary>
		/// On the first config (old null) or when music volume changes, music is re-applied over
		/// 0.25 s. A changed effect volume is applied to effects at once.
		/// </summary>
		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
		{
			base.OnConfigChanged(oldConfig, newConfig);

			if (oldConfig != null && newConfig != null)
			{
				Debug.Log("old config: " + oldConfig.MusicVolume + " new config: " + newConfig.MusicVolume);
			}
			else if (newConfig != null)
			{
				Debug.Log("old config is null, new config: " + newConfig.MusicVolume);
			}

			if ((oldConfig == null && newConfig != null) ||
				oldConfig.MusicVolume != newConfig.MusicVolume)
				UpdateMusicVolume(0.25f);

			if ((oldConfig == null && newConfig != null) ||
				oldConfig.EffectVolume != newConfig.EffectVolume)
				UpdateEffectVolume(0f);
		}

		/// <summary>
		/// Only stores the reset factors and the music priority reset. It does not call
		/// UpdateMusicVolume or UpdateEffectVolume itself.
		/// </summary>
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext,
												  UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			_speechFactor = 1f;
			_effectFactor = 1f;
			_musicFactor = 1f;
			_music.ResetPriority();
		}

		#endregion
		#region VOLUME / FADE STUFF

		/// <summary>
		/// Example: config speech volume 0.8, factor 1, modifier 1 and global fade 0.5 give 0.8
		/// without the fade and 0.4 with includeGlobalFade.
		/// </summary>
		public float GetSpeechVolume(bool includeGlobalFade = false)
		{
			float volume = Application.Config.Data.SpeachVolume*_speechFactor*SPEECH_VOLUME_MOD;
			if (includeGlobalFade)
				volume *= _globalFade.CurrentVolume;
			return volume;
		}

		/// <summary>
		/// Returns 0 while music is disabled. Otherwise, for example, config 1 × factor 0.5 × 0.55
		/// = 0.275. The global fade never affects music.
		/// </summary>
		public float GetMusicVolume()
		{
			float volume = 0f;
			if (_musicEnabled)
				volume = Application.Config.Data.MusicVolume*_musicFactor*MUSIC_VOLUME_MOD;
			return volume;
		}

		public void SetMusicVolume(float factor, float time = 0f)
		{
			_musicFactor = factor;
			UpdateMusicVolume(time);
		}

		public float GetEffectVolume(bool includeGlobalFade = false)
		{
			float volume = Application.Config.Data.EffectVolume*_effectFactor*EFFECT_VOLUME_MOD;
			if (includeGlobalFade)
				volume *= _globalFade.CurrentVolume;
			return volume;
		}

		public void SetEffectVolume(float factor, float time = 0f)
		{
			_effectFactor = factor;
			UpdateEffectVolume(time);
		}

		/// <summary>
		/// Both static and dynamic effects get the transition time, unlike damping and
		/// FadeAllEffects, which touch only _currentEffects.
		/// </summary>
		public void UpdateEffectVolume(float time)
		{
			_currentEffects.ForEach(item => item.UpdateVolume(time));
			_currentDynamicEffects.ForEach(item => item.UpdateVolume(time));
		}

		public void UpdateMusicVolume(float time)
		{
			_music.UpdateVolume(time);
		}

		#endregion
		#region SCENE CHANGE

		/// <summary>
		/// Virtual so a platform subclass can route each new source before it is used.
		/// </summary>
		public virtual AudioSource CreateAudioSource()
		{
			return _audioGameObject.AddComponent<AudioSource>();
		}

		/// <summary>
		/// Effects finish fading slightly before the exit fade ends, for example 1.8 s for a 2 s
		/// exit.
		/// </summary>
		public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
		{
			if (request.ExitFadeTime > 0)
				FadeAllEffects(0, request.ExitFadeTime*0.9f);
		}

		/// <summary>
		/// Drops all per-scene references. Speech players go too, because their sources come from
		/// characters in the old scene.
		/// </summary>
		public override void OnSceneChange(SceneChangeRequest request)
		{
			_sfxCollection = null;
			_pendingFades.Clear();
			_currentEffects.Clear();
			_currentDynamicEffects.Clear();
			_eventSoundAssets.Clear();
			_speakers.Clear();
		}

		/// <summary>
		/// Rebuilds the per-scene state once the new scene is loaded, then requests that scene's
		/// music.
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

			this.SetComponentBehaviours(this);

			_eventSoundAssets.Clear();

			foreach (GameObject obj in GameObject.FindGameObjectsWithTag("SoundEffect"))
			{
				if (RecursiveCheckEnabled(obj))
				{
					foreach (AudioSource source in obj.GetComponents<AudioSource>())
					{
						SoundItem item = new SoundItem(this, source);
						_currentEffects.Add(item);
						// Sources that were already enabled are switched off so that
						// OnSceneChangeComplete can start them at volume 0 and fade them in.
						if (source.enabled)
						{
							Debug.LogWarning("SoundEffect was enabled in Scene. Please disable to ensure smooth scene change!", source);
							item.Disable();
						}
					}
				}
			}
			// Dynamic effects skip the identifier check and are tracked only for volume updates.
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
		/// The nearest SceneObjectIdentifier up the parent chain decides. For example, a child with
		/// no identifier under a parent whose identifier is disabled returns false. If no
		/// identifier exists anywhere in the chain, the result is true.
		/// </summary>
		protected bool RecursiveCheckEnabled(GameObject obj)
		{
			if (obj.GetComponent<SceneObjectIdentifier>() != null)
			{
				return obj.GetComponent<SceneObjectIdentifier>().IsEnabled;
			}
			if (obj.transform.parent != null)
			{
				return RecursiveCheckEnabled(obj.transform.parent.gameObject);
			}
			return true;
		}

		/// <summary>
		/// With an enter fade, every effect starts silent, the global fade drops to 0, and both
		/// then rise to 1 over the enter fade time.
		/// </summary>
		public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
		{
			if (request.EnterFadeTime > 0)
			{
				Debug.Log("enter fade: " + request.EnterFadeTime);
				_currentEffects.ForEach(effect =>
				{
					effect.SetVolume(0);
					effect.Enable();
				});
				_globalFade.Set(0);
				FadeAllEffects(1, request.EnterFadeTime);
			}
		}

		public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{
			if (newState == ApplicationState.Start
				|| newState == ApplicationState.MainMenu
				|| newState == ApplicationState.IngameMenu)
			{
				RequestMainMenuMusic();
				FadeAllEffects(0, 1f);
			}
			else if (newState == ApplicationState.Ingame)
			{
				// A scene without a MusicRequest stops the current music over 1 s.
				if (!RequestSceneMusic())
					_music.Stop(1f);
				FadeAllEffects(1, 1f);
			}
			else if (newState == ApplicationState.Credits)
			{
				RequestCreditsMusic();
			}
		}

		private void RequestCreditsMusic()
		{
			RequestMainMenuMusic();
		}

		public void Fade(AudioSource source, float start, float target,
						 float time, ApplicationActionCompleteCallback callback = null)
		{

			VolumeFade fade = new VolumeFade(source, start, target,
											 time, callback);
			if (_pendingFades.Contains(fade))
				_pendingFades.Remove(fade);
			_pendingFades.Add(fade);
		}

		/// <summary>
		/// When there are no effects, the callback gets Success at once. Otherwise ResultCollection
		/// hands out one callback per effect and reports to the caller from those.
		/// </summary>
		public void FadeAllEffects(float target, float time, ApplicationActionCompleteCallback callback = null)
		{
			_globalFade.Move(target, time);
			if (_currentEffects.Count == 0 && callback != null)
			{
				callback(ApplicationActionResult.Success);
			}
			else
			{
				ResultCollection collection = new ResultCollection(callback);
				_currentEffects.ForEach(effect => effect.Fade(target, time, collection.AddCallback()));
			}
		}
		#endregion
		#region Update/Persist

		/// <summary>
		/// Speech ducking with hysteresis: any foreground speaker ducks at once, and undamping
		/// waits for 0.5 s of Time.deltaTime. With 0.2 s frames the delay goes 0.2, 0.4, 0.6, and
		/// UndampSpeech runs on the next frame. Music and fades advance by GuiSystem.DeltaTime
		/// instead.
		/// </summary>
		public override void OnUpdate()
		{
			bool speech = false;
			foreach (CharacterSpeechPlayer player in _speakers.Values)
			{
				player.Update();
				if(player.IsSpeaking() && !player.IsBackgroundSpeech)
					speech = true;
			}

			if (speech && !_isSpeechDamped)
			{
				DampSpeech();
				_speechDampDelay = 0;
			}

			if (!speech && _isSpeechDamped)
			{
				if (_speechDampDelay < 0.5f)
				{
					_speechDampDelay += Time.deltaTime;
				}
				else
				{
					UndampSpeech();
				}
			}

			_music.Update(Application.GuiSystem.DeltaTime);
			_pendingFades.RemoveWhere(fade => fade.AddTime(Application.GuiSystem.DeltaTime));
			_globalFade.AddTime(Application.GuiSystem.DeltaTime);
		}

		#endregion
		#region Music

		/// <summary>
		/// Returns whether the scene had any MusicRequest. Only the first one found is used.
		/// </summary>
		protected bool RequestSceneMusic()
		{
			MusicRequest[] requests =
				FindObjectsOfType(typeof(MusicRequest)) as MusicRequest[];
			if (requests.Length > 1)
			{
				Debug.LogWarning("There is more than one MusicRequest present in this scene!");
			}
			if (requests.Length >= 1)
			{
				RequestMusic(requests[0]);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Forces the looping "main_theme" item with priority, volume and fade 1. Unless enqueueOld
		/// is false, the item that was current before goes to Enqueue.
		/// </summary>
		public void RequestMainMenuMusic(bool enqueueOld = true)
		{
			MusicItem currentMusic = _music.CurrentMusic;
			MusicItem item = new MusicItem(this, Application.ResourceManager, "main_theme", 1, 1, 1, true);
			_music.Play(item, true);
			if (enqueueOld)
				_music.Enqueue(currentMusic);
		}

		public void RequestMusic(MusicRequest request)
		{
			PlayMusic(new MusicItem(this, Application.ResourceManager, request), false);
		}

		public void PlayMusic(string musicId, int priority, float volume,
							  float fade, bool loop, bool force = false)
		{
			MusicItem item = new MusicItem(this, Application.ResourceManager, musicId,
										   priority, volume, fade, loop);
			PlayMusic(item, force);
		}

		public void StopMusic(float fadeTime)
		{
			_music.Stop(fadeTime);
		}

		public void StopAllMusic(float fadeTime)
		{
			_music.StopAll(fadeTime);
		}

		private void PlayMusic(MusicItem item, bool force = false)
		{
			_music.Play(item, force);
		}

		#endregion
		#region Spoken text

		/// <summary>
		/// The speech player is created on first use. If that fails, onComplete receives Failed and
		/// nothing plays.
		/// </summary>
		public virtual void PlaySpokenText(SpokenTextAsset text, float delay, bool backgroundSpeech,
										   ApplicationActionCompleteCallback onComplete)
		{
			string characterId = text.Speaker.AssetId;

			if (!_speakers.ContainsKey(characterId))
			{
				if (!CreateCharacterSpeechPlayer(characterId))
				{
					if (onComplete != null)
						onComplete(ApplicationActionResult.Failed);
					return;
				}
			}

			_speakers[characterId].PlaySpeech(text, delay, backgroundSpeech, onComplete);
		}

		/// <summary>
		/// Needs both a character in the scene and its speech source. Either one missing logs a
		/// warning and returns false.
		/// </summary>
		protected virtual bool CreateCharacterSpeechPlayer(string characterId)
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
			_speakers.Add(characterId, new CharacterSpeechPlayer(speakingSource, this, Application.ResourceManager));
			return true;
		}

		/// <summary>
		/// Cancels only when that speaker is currently speaking this exact text.
		/// </summary>
		public void CancelSpokenText(SpokenTextAsset text)
		{
			CharacterSpeechPlayer player;
			if (_speakers.TryGetValue(text.Speaker.AssetId, out player) &&
				player.IsSpeaking(text))
			{
				player.CancelSpeech();
			}
		}

		/// <summary>
		/// The flag makes repeated calls no-ops. Music and effects duck over 0.25 s, and the global
		/// fade moves to 0.5 over 0.25 s. UndampSpeech reverses this over 0.5 s.
		/// </summary>
		private void DampSpeech()
		{
			if (!_isSpeechDamped)
			{
				_isSpeechDamped = true;
				_music.Damp(0.25f);
				_currentEffects.ForEach(item => item.Damp(0.25f));
				_globalFade.Move(0.5f, 0.25f);
			}
		}

		private void UndampSpeech()
		{
			if (_isSpeechDamped)
			{
				_isSpeechDamped = false;
				_music.Undamp(0.5f);
				_currentEffects.ForEach(item => item.Undamp(0.5f));
				_globalFade.Move(1, 0.5f);
			}
		}

		#endregion

		/// <summary>
		/// SfxInfo may override the volume. Without a SfxCollection or a matching sfx, onComplete
		/// gets Failed.
		/// </summary>
		public void PlayEventSound(String target, String filename,
								   float volume, ApplicationActionCompleteCallback onComplete = null)
		{
			volume = SfxInfo.GetVolume(filename, target, volume);
			if (_sfxCollection != null)
			{
				SfxCollection.Sfx sfx = _sfxCollection.GetSfx(filename);
				if (sfx != null)
				{
					GameObject soundSource = PlaySfx(sfx, onComplete, volume);
					SceneObjectBase sceneObject = Application.SceneManager.GetObject(target);

					// If the target or its focus transform is missing, the sound still plays, left
					// where the prefab was instantiated.
					if (sceneObject != null && soundSource != null)
					{
						Transform parent = sceneObject.GetFocusTransform();
						if (parent != null)
						{
							soundSource.transform.parent = parent;
							soundSource.transform.localPosition = Vector3.zero;
							soundSource.transform.localRotation = Quaternion.identity;
						}
						else
						{
							Debug.LogWarning("Couldn't attach event sound to traget \"" + target +
											 "\" focus target is missing!");
						}
					}
					else
					{
						Debug.LogWarning("Couldn't attach event sound to traget \"" + target +
										 "\" is missing!");
					}
				}
				else
				{
					Debug.LogWarning("Couldn't play event sound: \"" + filename + "\" is missing!");
					if (onComplete != null)
						onComplete(ApplicationActionResult.Failed);
				}
			}
			else
			{
				Debug.LogWarning("Couldn't play event sound: scene is missing a SfxCollection!");
				if (onComplete != null)
					onComplete(ApplicationActionResult.Failed);
			}
		}


		/// <summary>
		/// A volume of 0 means "use GetEffectVolume()", so 0 cannot be used to mute. PlayAndDestroy
		/// is added when the prefab lacks it.
		/// </summary>
		public GameObject PlaySfx(SfxCollection.Sfx sfx, ApplicationActionCompleteCallback onComplete = null,
			float volume = 0, bool includeGlobalFade = true)
		{
			if (sfx != null)
			{
				GameObject sfxSource = InstantiateAudioSourcePrefab();
				sfxSource.audio.clip = sfx.Clip;
				if (sfxSource.GetComponent<PlayAndDestroy>() == null)
				{
					sfxSource.AddComponent<PlayAndDestroy>();
				}
				sfxSource.GetComponent<PlayAndDestroy>()
						 .Play(volume != 0f? volume : GetEffectVolume(), this, onComplete, includeGlobalFade);
				return sfxSource;
			}
			return null;
		}
		/// <summary>
		/// Loads the prefab from "Audio/" plus name, for example "Audio/DefaultAudioSource". With a
		/// parent, it is snapped to that parent's origin.
		/// </summary>
		public virtual GameObject InstantiateAudioSourcePrefab(string name = "DefaultAudioSource", GameObject parent = null)
		{
			GameObject soundSourcePrefab = Application.ResourceManager.GetPrefab("Audio/" + name);
			GameObject audioGameObject = Instantiate(soundSourcePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (parent != null)
			{
				audioGameObject.transform.parent = parent.transform;
				audioGameObject.transform.localPosition = Vector3.zero;
				audioGameObject.transform.localRotation = Quaternion.identity;
			}
			return audioGameObject;
		}
		
		/// <summary>
		/// Pauses and resumes only speech players, not music or effects.
		/// </summary>
		public void Pause()
		{
			foreach (CharacterSpeechPlayer speakingCharacter in _speakers.Values)
			{
				speakingCharacter.Pause();
			}
		}

		public void UnPause()
		{
			foreach (CharacterSpeechPlayer speakingCharacter in _speakers.Values)
			{
				speakingCharacter.Resume();
			}
		}

		/// <summary>
		/// GetMusicVolume reads the flag, and the change applies instantly. The null check allows
		/// calls before Init.
		/// </summary>
		public void EnableMusic()
		{
			_musicEnabled = true;

			if (_music != null)
				UpdateMusicVolume(0);
		}

		public void DisableMusic()
		{
			_musicEnabled = false;

			if (_music != null)
				UpdateMusicVolume(0);
		}

		internal void SetMusicPitch(float pitch)
		{
			if (_music != null)
				_music.Pitch(pitch);
		}
	}
}

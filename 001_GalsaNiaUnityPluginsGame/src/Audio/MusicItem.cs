/*
 * Wraps one music track and plays it on an AudioSource through a small state machine. The
 * constructors store the settings and an effective volume, which is the track's volume times the
 * SoundManager's music volume. Play attaches the source and either starts at once or waits out a
 * delay, and Stop begins a fade-out. The owner calls Update every frame with the elapsed time. A
 * true result means the clip went back to the ResourceManager and the item can be dropped.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
	public class MusicItem
	{
		/// <summary>
		/// Idle is set only by the constructors. Canceled means a fade-out started by Stop is
		/// running.
		/// </summary>
		public enum MusicState
		{
			Idle,
			Playing,
			Paused,
			Canceled
		}
			
		public enum MusicPlayMode
		{
			Once = 0,
			Loop,
			LoopDelayed
		}
		
		private SoundManager _sndManager;
		private ResourceManager _resManager;
		
		private string _musicId;	  
	    private int _priority;
	    private float _minDelay;
	    private float _maxDelay;
	    private float _fadeTime;
		private float _volume;
		/// <summary>
		/// Effective volume is the track volume times the global music volume, e.g. 0.8 × 0.5 =
		/// 0.4. It is recomputed in Play and UpdateVolume.
		/// </summary>
		private float _maxVolume;
		
		private MusicState _state;
		private MusicPlayMode _playMode;
		
		private AudioSource _source;

		public string MusicId
		{
			get { return _musicId;	}
		}
		
		public int Priority
		{
			set { _priority = value; }
			get { return _priority; }
		}

		public float FadeTime
		{
			get { return _fadeTime;	}
		}
		
		public float Volume
		{
			get { return _volume; }
		}

		/// <summary>
		/// Seconds left to count down, used both by the Paused wait and by the Canceled fade.
		/// </summary>
		private float _currentDelay;
		
		public MusicItem(SoundManager sndManager,
		                 ResourceManager resManager,
		                 MusicRequest requester)
		{
			_sndManager = sndManager;
			_resManager = resManager;
			
			_musicId = requester.musicId;
			_priority = requester.priority;
			_minDelay = requester.minDelay;
			_maxDelay = requester.maxDelay;
			_playMode = requester.playMode;
			_fadeTime = requester.fadeTime;
		    
			_volume = requester.volume;
		    _maxVolume = _volume * _sndManager.GetMusicVolume();

			_state = MusicState.Idle;
		}
		
		/// <summary>
		/// In this variant the delay range stays 0, so only Once or Loop can be chosen.
		/// </summary>
		public MusicItem(SoundManager sndManager,
		                 ResourceManager resManager,
		                 string musicId,
		                 int priority,
		                 float volume = 1.0f,
		                 float fade = 1.0f,
		                 bool loop = false)
		{
			_sndManager = sndManager;
			_resManager = resManager;
			
			_musicId = musicId;
			_priority = priority;
			_playMode = loop ? MusicPlayMode.Loop : MusicPlayMode.Once;
			_fadeTime = fade;
			
			_volume = volume;
		    _maxVolume = _volume * _sndManager.GetMusicVolume();
		    
			_state = MusicState.Idle;
		}
		
		/// <summary>
		/// Copies playback settings from another item but keeps this item's track id, state, source
		/// and pending countdown.
		/// </summary>
		public void Apply(MusicItem item)
		{
			_priority = item._priority;
			_playMode = item._playMode;
			_fadeTime = item._fadeTime;
			
		    _volume = item._volume;
		    _maxVolume = item._maxVolume;
		}
		
		/// <summary>
		/// Update, the fades and UpdateVolume use the source set here, so Play must come before
		/// them.
		/// </summary>
		public void Play(AudioSource source, float delay)
		{
			_source = source;	
			
			_maxVolume = _volume * _sndManager.GetMusicVolume();
			
		    if (delay > 0.0f)
		    {
		        PausePlayback(delay);
		    }
		    else
		    {
		        StartPlayback();
		    }
		}

		private void StartPlayback()
		{
		    // The clip is fetched again on every start, including each Loop restart. It is
		    // released only in Unload.
		    _source.clip = _resManager.GetMusic(_musicId);
			    
			_source.volume = _maxVolume;
			_source.pitch = 1.0f;
			
		    _source.Play();

			_state = MusicState.Playing;
		}
		
		private void PausePlayback(float delay)
		{
			_state = MusicState.Paused;
		    _currentDelay = delay;
		}
		
		public void Stop(float fadeTime)
		{
			_state = MusicState.Canceled;
			
			_currentDelay = fadeTime;
		}

		/// <summary>
		/// Returns true only when the item has finished and released its clip.
		/// </summary>
		public bool Update(float deltaTime)
		{
			if (_state == MusicState.Playing)
		    {
		        if (!_source.isPlaying)
		        {
		            switch (_playMode)
		            {
		                case MusicPlayMode.Loop:
		                    StartPlayback();
		                    break;

		                case MusicPlayMode.LoopDelayed:
		                    // Between passes the item waits a random time in [_minDelay,
		                    // _maxDelay], and the Paused branch then restarts it.
		                    PausePlayback(UnityEngine.Random.Range(_minDelay, _maxDelay));
		                    break;

		                default:
		                    Unload();
		                    return true;        // discard item;
		            }
		        }
		    }
		    else if (_state == MusicState.Paused)
		    {
		        // The countdown must reach zero or below before playback starts. A 0.5 s delay
		        // with 0.2 s frames goes 0.3, 0.1, -0.1 and starts on the fourth call.
		        if (_currentDelay > 0.0f)
		        {
		            _currentDelay -= deltaTime;
		        }
		        else
		        {
		            StartPlayback();
		        }
		    }
		    else if (_state == MusicState.Canceled)
		    {
		        if (_currentDelay > 0.0f)
		        {
		            // Dividing the current volume by the remaining time gives a linear ramp to
		            // zero. Volume 0.6 with 2 s left and 0.5 s frames goes 0.45, 0.3, 0.15.
		            _source.volume -= (_source.volume / _currentDelay) * deltaTime;
		            _currentDelay -= deltaTime;
		        }
		        else
		        {
		            _source.Stop();
		            Unload();
		            return true;        // discard item;
		        }
		    }
		    
		    return false;
		}
		        
		private void Unload()
		{
		    if (_source != null && _source.clip != null)
		    {
		        var clip = _source.clip;
		        _source.clip = null;

				_resManager.UnloadResource(clip);
		    }
		}
		
		public void UpdateVolume(float time)
		{
			var lastMaxVolume = _maxVolume;
			_maxVolume = _volume * _sndManager.GetMusicVolume();
			
			// Only a changed music volume leads to any action. A time above zero fades to the new
			// full level, and otherwise the level is set directly.
			if (lastMaxVolume != _maxVolume)
			{
				if(time > 0.0f)
				{
					Fade(1.0f, time);
				}
				else
				{
					_source.volume = _maxVolume;
				}
			}
		}
        
		public void Damp(float time)
		{
			// Damp aims at half the effective volume, while Undamp aims at the full level.
			Fade(0.5f, time);
		}
		
		public void Undamp(float time)
		{
			Fade(1.0f, time);
		}
		
		public void Fade(float targetValue, float time)
		{
			// The SoundManager fades from the source's present volume to the effective volume
			// times the factor.
			_sndManager.Fade(_source, _source.volume, _maxVolume * targetValue, time, null);
		}

		internal void Pitch(float pitch)
		{
			if(_source != null)
			{
				_source.pitch = pitch;
			}
		}

		public bool IsPlaying
		{
			get { return _state == MusicState.Playing;}
		}
	}
}

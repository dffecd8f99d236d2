using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Audio
{

	/// <summary>
	/// This class is used to play back music with fade in, fade out and song ducking.
	/// The songs will be played in a queue, the songs are not sorted by anything !!
	/// Do not try to do crossfading with this, it woun't work ;)
	/// </summary>
	public class MusicPlayer
	{

		/// <summary>
		/// each played audio clip has a MusicItem associated with it. 
		/// The MusicItem has a priority and the MusicPlayer will only switch 
		/// to the next audio clip if priority is equally or higher then the current one.
		/// </summary>
		public MusicItem CurrentMusic
		{
			get { return _currentMusic; }
		}

		/// <summary>
		/// The manager is used to get the global music volume.
		/// AudioSource is used to play the audio clip.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="source"></param>
		public MusicPlayer(SoundManager manager, AudioSource source)
		{
			_manager = manager;
			_source = source;
			_source.volume = manager.GetMusicVolume();
			_musicQueue = new Queue<MusicItem>();
		}

		private SoundManager _manager;
		private AudioSource _source;

		private MusicItem _currentMusic;
		private Queue<MusicItem> _musicQueue;

		//*************** playing ***************

		/// <summary>
		/// add the given music item to the player. after the current music item played, 
		/// this one plays, except a newer with equal or higher priority added until then
		/// or a playback on the player is forced by a music item with higher priority.
		/// CAUTION: the current music item is stopped, if the new added item has equal or greater priority
		/// or if you set the 'force' flag to true!!!
		/// </summary>
		/// <param name="item">MusicItem to play</param>
		/// <param name="force">when true, ignores the current music items priority and forces the item to play</param>
		public void Play(MusicItem item, bool force = false)
		{
			if (item == null) {
				return;
			}

			// With nothing playing, the item waits in the queue; Update starts it on the next
			// tick.
			if (_currentMusic == null) {
				Enqueue(item);
				return;
			}
			
			if (_currentMusic != null) {
				// Requesting the music already playing only updates its settings instead of
				// restarting it.
				if (_currentMusic.MusicId == item.MusicId && _currentMusic.IsPlaying) { // already running
					_currentMusic.Apply(item);
				} else if (item.Priority >= _currentMusic.Priority || force) {
					// A winning item drops everything queued before it; it starts once the current
					// music has faded out and Update sees it finished.
					_musicQueue.Clear();
					Enqueue(item);
					// An item with lower priority and no force flag is discarded, not queued.
					_currentMusic.Stop(item.FadeTime);
				}
			}
		}

		public void Enqueue(MusicItem item)
		{
			if (item == null) {
				return;
			}
			_musicQueue.Enqueue(item);
		}

		public void Stop(float fadeTime)
		{
			if (_currentMusic != null) {
				_currentMusic.Stop(fadeTime);
			}
		}

		public void StopAll(float fadeTime)
		{
			_musicQueue.Clear();
			Stop(fadeTime);
		}

		public void Fade(float targetValue, float time)
		{
			if (_currentMusic != null) {
				_currentMusic.Fade(targetValue, time);
			}
		}

		internal void UpdateVolume(float time)
		{
			if (_currentMusic != null) {
				_currentMusic.UpdateVolume(time);
			} else {
				// With no current music the source volume follows the global music volume right
				// away.
				_source.volume = _manager.GetMusicVolume();
			}
		}

		public void Update(float deltaTime)
		{
			// Update returns true when the current item has finished, which frees the slot for the
			// next queued item in the same call.
			if (_currentMusic != null && _currentMusic.Update(deltaTime)) {
				_currentMusic = null;
			}

			if (_currentMusic == null && _musicQueue.Count > 0) {
				_currentMusic = _musicQueue.Dequeue();
				// The fade in uses half of the item's fade time.
				_currentMusic.Play(_source, _currentMusic.FadeTime * .5f);
			}
		}

		/// <summary>
		/// The flag keeps repeated Damp or Undamp calls from stacking; it only changes while music
		/// is playing.
		/// </summary>
		private bool _damped = false;
		public void Damp(float time)
		{
			if (!_damped && _currentMusic != null) {
				_damped = true;
				_currentMusic.Damp(time);
			}
		}
		public void Undamp(float time)
		{
			if (_damped && _currentMusic != null) {
				_damped = false;
				_currentMusic.Undamp(time);
			}
		}

		internal void Pitch(float pitch) {
			if (_currentMusic != null) {
				_currentMusic.Pitch(pitch);
			}
		}

		internal void ResetPriority()
		{
			if (_currentMusic != null) {
				// Setting priority to 0 lets any following Play call replace the current music.
				_currentMusic.Priority = 0;
			}
		}
	}



	public class SoundItem {
		

		private SoundManager _manager;
		private AudioSource _source;
		/// <summary>
		/// _defaultVolume is the source volume at creation; _maxVolume is that times the effect
		/// volume, and fades and SetVolume are fractions of it.
		/// </summary>
		private float _defaultVolume, _maxVolume;

		public SoundItem(SoundManager manager, AudioSource source) {
			_manager = manager;
			_source = source;
			_defaultVolume = source.volume;
			source.volume *= manager.GetEffectVolume(false);
			_maxVolume = source.volume;
		}

		public void Enable() {
			_source.enabled = true;
		}

		public void Disable() {
			_source.enabled = false;
		}

		public void Fade(float target, float time, ApplicationActionCompleteCallback callback = null) {
			_manager.Fade(_source, _source.volume, _maxVolume * target, time, callback);
		}

		public void SetVolume(float volume) {
			_source.volume = _maxVolume * volume;
		}

		public void UpdateVolume(float time) {
			float oldMaxVolume = _maxVolume;
			_maxVolume = _defaultVolume * _manager.GetEffectVolume(false);
			if (oldMaxVolume != _maxVolume) {
                if (time == 0f) { // immediatly apply when time is 0
					SetVolume(1f);
				} else {
					Fade(1f, time);
				}
			}
		}


		private bool _damped = false;
		public void Damp(float time)
		{
			if (!_damped) {
				_damped = true;
				// Ducking halves the volume relative to the current maximum: with _maxVolume 0.6
				// it fades to 0.3.
				Fade(.5f, time);
			}
		}
		public void Undamp(float time)
		{
			if (_damped) {
				_damped = false;
				Fade(1f, time);
			}
		}

	}



	/// <summary>
	/// Moves a source's volume linearly from start to target over time seconds, advanced by
	/// AddTime.
	/// </summary>
	public class VolumeFade {

		private AudioSource _source;

		private float _startVolume;
		private float _targetVolume;

		private float _time;
		private float _currentTime;

		private ApplicationActionCompleteCallback _callback;

		public VolumeFade(AudioSource source, float start, float target, float time, ApplicationActionCompleteCallback callback = null)
		{
			_source = source;

			_startVolume = start;
			_targetVolume = target;
			_time = time;
			_currentTime = 0;

			_callback = callback;
		}

		/// <summary>
		/// Only reports cancellation; the source keeps whatever volume it reached.
		/// </summary>
		public void Cancel()
		{
			if (_callback != null) {
				_callback.Invoke(ApplicationActionResult.Canceled);
			}
		}

		public bool AddTime(float deltaTime)
		{
			_currentTime += deltaTime;

			// Strict comparison, so the target is set and true returned only on the step that
			// passes time; a time of 0 finishes on the first positive step.
			if (_currentTime > _time) {
				_source.volume = _targetVolume;
				if (_callback != null) {
					_callback.Invoke(ApplicationActionResult.Success);
				}
				return true;
			} else {
				_source.volume = Mathf.Lerp(_startVolume, _targetVolume, _currentTime / _time);
				return false;
			}
		}

		/// <summary>
		/// Hash and equality go by the source alone, so two fades on the same AudioSource count as
		/// equal in lists and sets.
		/// </summary>
		public override int GetHashCode()
		{
			return _source.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return GetHashCode() == obj.GetHashCode();
		}

	}

}

/*
 * Plays footstep sounds by watching two foot objects every frame. A downward raycast against the
 * Groundtype layer shows when a foot comes close to the ground. On touch-down, a clip for that
 * foot and the ground type is chosen and played on an AudioSource belonging to that foot.
 * SetComponent receives the SoundManager and creates those sources, so it must run before any step
 * can sound. A shared cooldown stops steps from sounding too close together. A per-foot record of
 * the last clip stops the same clip from playing twice in a row when others exist.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	/// <summary>
	/// Asset holding the candidate clips for each foot on one ground type.
	/// </summary>
	public class StepSoundSet: ScriptableObject
	{
		public List<AudioClip> leftSounds;
		public List<AudioClip> rightSounds;
	}

	[AddComponentMenu("GalsaNia/Audio/StepSound Controller")]
	public class StepSoundController: MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
	{
	
		[Serializable]
		public class GroundTypeSet
		{
			public string groundType;
			public StepSoundSet sounds;
		}
		
		/// <summary>
		/// Matched exactly against the ground type followed by "#default", e.g. "wood#default". The
		/// first match wins.
		/// </summary>
		public List<GroundTypeSet> groundTypes;

		private SoundManager _soundManager;

        public GameObject LeftFoot;
        public GameObject RightFoot;

        protected AudioSource _leftSource;
        protected AudioSource _rightSource;
		
		public float pitch = 0f;
		
        /// <summary>
        /// Keyed "left" and "right". It is seeded in the constructor, because the Dictionary
        /// indexer read in GetStepSound throws on a missing key.
        /// </summary>
        private Dictionary<string, AudioClip> _lastPlayed;
		
		public StepSoundController()
		{
			this._lastPlayed = new Dictionary<string, AudioClip>();
			this._lastPlayed.Add("left", null) ;
		    this._lastPlayed.Add("right",null);
		}
		
        public void Start()
        {
			if(this.pitch == 0f)
			{
				Debug.LogError("Pitch Value of StepSoundController is invalid!", this);
			}
			
			// Bit mask that limits raycasts to the Groundtype layer, which StepSoundGroundSource
			// puts its objects on.
			this._hitMask = 1 << LayerMask.NameToLayer("Groundtype");
        }
			
		public virtual void Update()
		{
			// Seconds since the last step sound, shared by both feet.
			this._cooldown += Time.deltaTime;
			this.UpdateAutoDriven();
		}

		private float _cooldown = 0;

		private void UpdateAutoDriven()
		{
			// the foot is considered to be up if its (world-space) distance
			// to ground is greater then a threshold value. if the foot
			// touches ground, a sound is fired.
			if(this.LeftFoot != null && this.RightFoot != null)
			{
				this._leftFootDown = this.CheckDownAndPlaySound(this._leftFootDown, this.LeftFoot.transform.position, "left", ref this._cooldown);
				this._rightFootDown = this.CheckDownAndPlaySound(this._rightFootDown, this.RightFoot.transform.position,  "right", ref this._cooldown);
			}
		}
		
		/// <summary>
		/// Hysteresis: a foot counts as down below autoDown and as up above autoUp. A distance
		/// between them, such as 0.04, keeps the last state.
		/// </summary>
		public float autoUp = 0.05f;
		public float autoDown = 0.035f;
		
		private int _hitMask = -1;
		
		private bool _leftFootDown = true, _rightFootDown = true; 
		
		/// <summary>
		/// Returns the foot's new down flag. When the ray hits nothing, the flag stays as it was.
		/// </summary>
		private bool CheckDownAndPlaySound(bool down, Vector3 pos, string foot, ref float cooldown)
		{
			RaycastHit hit;
			if (Physics.Raycast(pos, Vector3.down, out hit, float.PositiveInfinity, this._hitMask))
            {				
                if (!down && hit.distance < this.autoDown)
                {
					// down event, play a sound
					if(cooldown < 0.3f)
					{
						// Within 0.3 s of the last step the foot stays marked up. The touch is
						// then tested again on later frames and can still sound once the cooldown
						// has passed.
						return false;
					}
					
					var groundType = "default";
					var src = hit.collider.GetComponent<StepSoundGroundSource>();
					if(src != null)
					{
						groundType = src.type;
					}
					
					// Uses the ground type "default" when the hit collider has no
					// StepSoundGroundSource.
					this.PlayStepsound(groundType + "#" + "default", foot);
                    cooldown = 0;
                    return true;
                }
                else if (down && hit.distance > this.autoUp)
                {
					// up event, mark the foot
                    return false;
                }
            }

			return down;
		}

		#region IApplicationComponentBehaviour implementation

		public void SetComponent (SoundManager component)
		{
			this._soundManager = component;


            if (this.LeftFoot == null || this.RightFoot == null)
            {
                Debug.LogError("Stepsound Controller is missing tagged foot", this);
                return;
            }

            if (this.LeftFoot != null)
            {
                this._leftSource = component.InstantiateAudioSourcePrefab("DefaultStepSoundSource", this.LeftFoot).audio;
            }
            if (this.RightFoot != null)
            {
                this._rightSource = component.InstantiateAudioSourcePrefab("DefaultStepSoundSource", this.RightFoot).audio;
			}

            this._leftSource.loop = false;
            this._leftSource.playOnAwake = false;
            // The prefab's volume is scaled by the effect volume, read once here.
            this._leftSource.volume *= component.GetEffectVolume(false);
            this._rightSource.loop = false;
            this._rightSource.playOnAwake = false;
            this._rightSource.volume *= component.GetEffectVolume(false);
		}

		#endregion
		
		private void PlayStepsound(string groundType, string foot)
        {
            var clip = this.GetStepSound(groundType, foot);
            if (clip != null)
            {
                // Any foot name other than "right" uses the left source.
                this.PlayStepsound(foot == "right" ? this._rightSource : this._leftSource, clip);
                this._lastPlayed[foot] = clip;
            }
            else
            {
                Debug.LogWarning(String.Format("didn't find step sound for groundType '{0}' and '{1}' foot!", groundType, foot), this);
            }
            
        }

        private string GetGroundType(Vector3 pos)
        {
            RaycastHit hit;
            if (Physics.Raycast(pos, Vector3.down, out hit, float.PositiveInfinity, this._hitMask))
            {
                var src = hit.collider.GetComponent<StepSoundGroundSource>();
                if (src != null)
                {
                    return src.type;
                }
            }

            return "default";
        }

        private AudioClip GetStepSound(string groundType, string foot)
        {
            var sounds = this.GetStepSounds(groundType, foot);
            if (sounds != null)
            {
                // A single clip is returned even if it just played, because removing it would
                // leave nothing.
                if (sounds.Count == 1)
				{
                    return sounds[0];
				}
				
            	// GetStepSounds returns a fresh list, so removing the last played clip leaves the
            	// asset untouched. With three clips, the choice falls among the other two.
            	sounds.RemoveAll(
            		delegate(AudioClip clip)
	                {
	                    return clip == this._lastPlayed[foot];
	                }
            	);
				
                if (sounds.Count >= 1)
				{
                    // The integer Random.Range excludes its maximum, so the index runs from 0 to
                    // Count-1.
                    return sounds[UnityEngine.Random.Range(0, sounds.Count)];
				}
            }

            return null;
        }

        private List<AudioClip> GetStepSounds(string groundType, string foot)
        {
            GroundTypeSet gtSet = null;
            foreach (var gt in this.groundTypes)
            {
                if (gt.groundType == groundType)
                {
                    gtSet = gt;
                    break;
                }
            }

            if (gtSet == null)
            {
                Debug.LogWarning("no StepSound Set for GroundType '" + groundType + "'");
                return null;
            }

            var returnSounds = new List<AudioClip>();
            switch (foot)
            {
                case "left":
                    returnSounds.AddRange(gtSet.sounds.leftSounds);
                    break;

                case "right":
                    returnSounds.AddRange(gtSet.sounds.rightSounds);
                    break;

                default:
                    Debug.LogWarning("unknown foot " + foot);
                    return null;
            }

            return returnSounds;			
        }

        private void PlayStepsound(AudioSource source, AudioClip clip)
        {
            if (source != null && clip != null)
            {
                // The pitch is set on every play. Start logs an error while it is still 0.
                source.pitch = pitch;
                source.clip = clip;
                source.Play();
            }
        }
	}
}

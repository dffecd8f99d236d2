/*
 * Keeps a first-in, first-out queue of animation requests, each a clip with an optional reference
 * and a fade time, and reports the head request as the current clip to whatever consumes it
 * through the driver interface. Every movement query answers no except stop, and every movement
 * value is zero, so an avatar driven by it stays in place while clips play. NextClip advances only
 * while more than one request is queued, so the last request stays current until Clear. When the
 * head request carries a reference, IsMatchRequired samples it at the clip's normalized time, read
 * from the avatar controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    // directs an animation to play once, and stops after that.
    public class AnimationPlayback : IMecaDriver
    {
		/// <summary>
		/// AvatarController.Update copies its own speaker here every frame, so a value set directly
		/// is overwritten.
		/// </summary>
		public ISpeachProvider Speaker;
        private AvatarController _ctrl;
		/// <summary>
		/// Index 0 is the current request; later entries wait behind it.
		/// </summary>
		private List<AnimationRequest> _queue = new List<AnimationRequest>();


        public AnimationPlayback(AvatarController avatarController)
        {
            _ctrl = avatarController;
        }

		public void Queue( AnimationClip clip, AnimationReference reference, float fadeTime = 0.0f )
		{
			// Appends without interrupting the current head, so a new clip plays only after the
			// earlier ones are advanced past.
			_queue.Add( new AnimationRequest( clip, reference, fadeTime ) );
		}

		public void Clear()
        {
			_queue.Clear();
		}

		public AnimationClip CurrentClip
		{
			get { return _queue.Count > 0 ? _queue[0].Clip : null; }
		}

		public float CurrentClipFadeTime
		{
			get { return _queue.Count > 0 ? _queue[0].FadeTime : 0.0f; }
		}

		public AnimationReference Reference
		{
			get { return _queue.Count > 0 ? _queue[0].Reference : null; }
		}

        #region Implementation of IMecaDriver
        public void Update()
        {
        }

        /// <summary>
        /// With [A, B] queued, A is removed and true is returned; with only [B], false is returned
        /// and B remains current.
        /// </summary>
        public bool NextClip()
        {
			if( _queue.Count > 1 )
			{
				_queue.RemoveAt(0);
				return true;
			}
			return false;
		}

        public bool IsTalkGestureRequested()
        {
			// A queued animation suppresses the talk gesture even while the speaker is talking.
			if (Speaker == null)
				return false;
			if (_queue.Count > 0)
				return false;
			return Speaker.IsTalking;
		}

        public bool IsAnimationRequested()
		{
			return _queue.Count > 0;
		}

        public bool IsStandTurnRequested()
        {
            // not applicable in this controller.
            return false;
        }

        public bool IsTurnAroundRequested()
        {
            // not applicable in this controller.
            return false;
        }

        public bool IsWalkRequested()
        {
            // not applicable in this controller.
            return false;
        }

        public bool IsStepRequested()
        {
            // not applicable in this controller.
            return false;
        }

        public bool IsStopRequested()
        {
            // not applicable in this controller.
            return true;
        }

        public float MatchScale
        {
            get
            {
                return 1.0f;
            }
        }

        public bool IsMatchRequired( out Vector3? pos, out Quaternion? rot )
        {
			if ( Reference != null )
			{
				// Passing the clip makes the controller ask the wrapper for that clip's normalized
				// time rather than the active state's time.
				float norm = _ctrl.GetAnimationNormalizedTime( CurrentClip );
                pos = Reference.GetNormalizedReferencePosition( norm );
                rot = Reference.GetNormalizedReferenceRotation( norm );
				return true;
			}
			pos = null;
			rot = null;
			return false;
        }

        public float Step
        {
            get { return 0; }
        }

        public float Strafe
        {
            get { return 0; }
        }

        public float MoveSpeed
        {
            get { return 0; }
        }

        public float MoveAngle
        {
            get { return 0; }
        }
        #endregion

		#region Helper
		/// <summary>
		/// Immutable in practice: fields are set once by the constructor and only read through the
		/// properties above.
		/// </summary>
		private class AnimationRequest
		{
			public AnimationClip Clip;
			public AnimationReference Reference;
			public float FadeTime;

			public AnimationRequest( AnimationClip clip, AnimationReference reference, float fadeTime )
			{
				Clip = clip;
				Reference = reference;
				FadeTime = fadeTime;
			}
		}
		#endregion
   }
}

using System;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours.Scene;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	[Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
	public class MotionJob {

		public delegate void MotionCompleteHandler (MotionCompleteResult e);
		public EventUtil<MotionCompleteHandler> MotionComplete = new EventUtil<MotionCompleteHandler> ();
		public static float FACING_MIN_POS_TOLERANCE = 0.2f;
		public static float ROTATION_PRECISION = 2.0f;
		public static float POSITION_PRECISION = 0.5f;
		
		public float TargetPositionTolerance;
		public Vector3 TargetPosition;
        public Quaternion TargetRotation;

        public float TargetRotationTolerance;
		/// <summary>
		/// A rotation tolerance of 360 accepts any facing, and HasTargetRotation reads false for
		/// such a job.
		/// </summary>
		public static MotionJob Create(Vector3 pos, float posTolerance, MotionCompleteHandler callback = null) {
			MotionJob t = new MotionJob ();
			t.TargetPositionTolerance = posTolerance;  
			t.TargetPosition = pos;
			t.TargetRotationTolerance = 360.0f;
			if(callback != null)
				t.MotionComplete += callback;
			return t;
		}
		public static MotionJob Create(Vector3 pos, float posTolerance, Quaternion rot, float rotTolerance, MotionCompleteHandler callback = null) {
			MotionJob t = new MotionJob ();
			t.TargetPositionTolerance = posTolerance;  
			t.TargetPosition = pos;
			t.TargetRotation = rot;
			t.TargetRotationTolerance = rotTolerance;
			if(callback != null)
				t.MotionComplete += callback;
			return t;
		}
		private MotionJob() {

		}
		public void Complete(MotionCompleteResult result) {
			// All handlers are dropped before the single invoke, so a handler that starts a new
			// job does not complete this one again.
			var handlers = MotionComplete;
			if (handlers == null) return;
			MotionComplete = null;
			handlers.Invoke(result);
		}	
		public bool IsRotationWithinTolerance(Transform trx) {
			float diff = Mathf.Abs(Quaternion.Angle(trx.rotation, TargetRotation));
			// The tolerance never goes below ROTATION_PRECISION. A tolerance of 0 still accepts
			// within 2 degrees.
			return diff <= Math.Max(TargetRotationTolerance, ROTATION_PRECISION);
		}
		public bool IsPositionWithinTolerance(Transform trx) {
			float dist = (TargetPosition - trx.position).magnitude;
			// Same floor for position: a tolerance of 0.1 still accepts anything within 0.5 units.
			return dist <= Math.Max(TargetPositionTolerance, POSITION_PRECISION);
		}
		public bool IsWithinTolerance(Transform trx) {
			// Position, rotation and facing must all pass.
			return IsPositionWithinTolerance(trx) && IsRotationWithinTolerance(trx) && IsFacingValid (trx);
        }

		public bool IsFacingRequired {
			// Only jobs with a position tolerance above 0.2 need the character to face the target.
			get { return TargetPositionTolerance > FACING_MIN_POS_TOLERANCE; }
		}

		public bool IsFacingValid(Transform trx) {
			// If we are supposed to be tracking movement, then we need to face within 30 degrees of the direction to the target
			if (IsFacingRequired) {
				Vector3 toTarget = TargetPosition - trx.position;
				// Flatten to the horizontal plane so a height difference doesn't count toward the
				// facing angle.
				toTarget.y = 0.0f;
				float angleToTarget = Vector3.Angle(trx.forward, toTarget);
				return Mathf.Abs(angleToTarget) < 30.0f;
			}
			// Otherwise we are doing a static move where the target is close enough that our rotation would be off too much if we went 180 degrees
			else
				return true;
		}
		public float DistanceToTarget(Transform trx) {
			return (TargetPosition - trx.position).magnitude;
		}
		
		public bool IsMatchRequired { 
			// A zero tolerance on either axis asks for an exact animator match.
			get { return TargetPositionTolerance == 0.0f || TargetRotationTolerance == 0.0f; } 
		}
		public MatchTargetWeightMask MatchMask { 
			get { 
				// Position weight is all or nothing. Rotation weight is 1 only when the rotation
				// tolerance is exactly zero.
				Vector3 positionMask = TargetPositionTolerance == 0.0f ? Vector3.one : Vector3.zero;
				int rotationMask = TargetRotationTolerance == 0.0f ? 1 : 0;
				return new MatchTargetWeightMask(positionMask, rotationMask);
			} 
		}
		public bool HasTargetRotation {
			get { return TargetRotationTolerance < 360.0f;}
		}
	}
}

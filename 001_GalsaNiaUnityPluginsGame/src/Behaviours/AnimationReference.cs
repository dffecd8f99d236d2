/*
 * Samples six curves into a reference position and rotation, at an absolute time or at a fraction
 * of the clip length, negating the x position and the y and z rotations.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	public class AnimationReference : ScriptableObject {
	
		public AnimationCurve pos_x = new AnimationCurve();
		public AnimationCurve pos_y = new AnimationCurve();
		public AnimationCurve pos_z = new AnimationCurve();
		public AnimationCurve rot_x = new AnimationCurve();
		public AnimationCurve rot_y = new AnimationCurve();
		public AnimationCurve rot_z = new AnimationCurve();
		
		public Vector3 GetReferencePosition(float t) {
			return new Vector3(-pos_x.Evaluate(t), pos_y.Evaluate(t), pos_z.Evaluate(t));
		}
		
		public Quaternion GetReferenceRotation(float t) {
			// The right-most factor acts first, so the x rotation is applied, then y, then z.
			return Quaternion.Euler(0, 0, -rot_z.Evaluate(t)) * Quaternion.Euler(0, -rot_y.Evaluate(t), 0) * Quaternion.Euler(rot_x.Evaluate(t), 0, 0);
		}
		
		public Vector3 GetNormalizedReferencePosition(float t) {
			return GetReferencePosition(Length*t);
		}
		
		public Quaternion GetNormalizedReferenceRotation(float t) {
			return GetReferenceRotation(Length*t);
		}
		
		public float Length {
			// Only pos_x sets the length; when pos_x has no keys the index becomes -1 and the
			// access throws.
			get { return pos_x.keys[pos_x.length-1].time; }
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	[AddComponentMenu("GalsaNia/Identifier/Shot")]
    public class ShotIdentifier : MonoBehaviour
    {
		[System.Serializable]
		public class ShotTransition
		{
			public ShotTransition() {}
			public ShotTransition(string target, AnimationClip clip)
			{
				this.targetShot = target;
				this.transitionAnimation = clip;
			}

			public string targetShot;
			public AnimationClip transitionAnimation;
		}

        public string shotName;

        public List<ShotTransition> transitions;

        // a set of tags the query method is checking for
        public List<string> specialCaseTags;

        /// <summary>
        /// returns the animation for the transition to the target shot specified in the input parameter
        /// </summary>
        /// <param name="shot">Target shot name</param>
        /// <returns>If there is a defined transition, the animation for that transition is returned. Otherwise, null is returned.</returns>
        public AnimationClip GetAnimationForTargetShot(string shot)
        {
            // check if a transition to the target shot exists
            ShotTransition transition = transitions.Find(st => st.targetShot == shot);
            // The first transition with a matching name wins. The transitions list must not be
            // null.
            return transition != null ? transition.transitionAnimation : null;
        }

		/// <summary>
		/// is the Shot animated or static
		/// </summary>
		public bool IsAnimated
		{
			// Checks the Animation on this object, not the one passed to GetDefaultAnimation.
			get { return animation != null && animation.GetClipCount() > 0; }
		}

		internal AnimationClip GetDefaultAnimation(Animation camAnimComp)
		{
			if (camAnimComp != null && camAnimComp.GetClipCount() > 0)
			{
				// Animation exposes its states only through enumeration, so the first state's clip
				// is taken as the default.
				IEnumerator e = camAnimComp.GetEnumerator();

				// we have to call MoveNext to get to the first animation state
				if (e.MoveNext())
				{
					AnimationState animState = e.Current as AnimationState;
					return animState.clip;
				}
			}
			return null;
		}
    }
}

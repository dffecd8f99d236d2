/*
 * Plays the clips named in affectedAnimations as stepped poses: it samples the clip and then waits
 * sampelRate seconds before advancing clip time by the same amount. Other names go through the
 * base controller, and both paths end on the "@end" state with Success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class StopMotionAnimationPlayer : SimpleAnimationController
    {   
        public float sampelRate = 1;
        public List<string> affectedAnimations;
		

        public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            if(affectedAnimations.Contains(name))
            {
                StartCoroutine(AsyncPlayStopMotionAnimation(name, force, onComplete));
            }
            else
            {
                base.PlayAnimation(name, force, onComplete);
            }
        }

        private IEnumerator AsyncPlayStopMotionAnimation(string name, bool force, ApplicationActionCompleteCallback onComplete = null)
        {
            AnimationClip clip = animation.GetClip(name);
            float t = 0;
            // For a 1-second clip with sampelRate 0.25, poses are sampled at 0, 0.25, 0.5 and
            // 0.75, and the "@end" state then shows the final frame.
            while(t < clip.length)
            {
                gameObject.SampleAnimation(clip, t);
                yield return new WaitForSeconds(sampelRate);
                t += sampelRate;
            }

            SetVisualState(name + "@end");
            if (onComplete != null)
            {
                onComplete(ApplicationActionResult.Success);
            }
        }
    }
}

/*
 * Wraps a single named clip of the Animation component as a tree node. Its time, weight and
 * enabled flag map directly onto that clip's AnimationState.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public class AnimationTreeLeaf : IAnimationTreeNode
    {
        public string AnimationRef;


        public AnimationTreeLeaf(string animationRef, UnityEngine.Animation anim) 
        :base(anim)
        { 
            AnimationRef = animationRef;
        }

        public override float GetCurrentTime()
        {
            if (_anim.IsPlaying(this.AnimationRef))
            {
                // Time is wrapped into one clip length, so a looping clip at 2.5 with length 1.0
                // reads as 0.5.
                return _anim[AnimationRef].time % _anim[AnimationRef].length;
            }
            else
            {
                // A clip that is not playing reports its full length, so transition windows at the
                // clip's end can still match.
                return _anim[AnimationRef].length;
            }
        }

        public override void AddWeight(float parentWeight)
        {
            // Weight accumulates across calls until ClearWeight sets it back to 0.
            _anim[AnimationRef].weight += parentWeight;
        }

        public override void ClearWeight()
        {
            _anim[AnimationRef].weight = 0;
        }

        public override void SetCurrentTime(float time)
        {
            _anim[AnimationRef].time = time;
        }

        public override void SetEnabled(bool enabled)
        {
            _anim[AnimationRef].enabled = enabled;
        }


        public override bool IsPlaying()
        {
            return _anim.IsPlaying(AnimationRef);
        }
    }
}

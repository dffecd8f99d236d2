/*
 * Implements a transition as a list of candidate clips, each tied to a time window of the outgoing
 * animation. FindMatchingTransition picks the first entry whose window overlaps the last frame's
 * time span. BeginTransition plays that entry's clip, IsTransitionComplete waits for the clip to
 * stop, and EndTransition sets the next node's start time. Node calls go to the active entry's
 * clip and do nothing when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public class AnimationTransitionSet : IAnimationTransition
    {
        public class TransitionEntry
        {
            public IAnimationTreeNode Animation;

            /// <summary>
            /// Time at which the entry's clip starts. Both AddTransition overloads set it and
            /// FollowUpStartTime to 0.
            /// </summary>
            public float TransitionStartTime;

            public float MinReferenceTime;
            public float MaxReferenceTime;
            public float FollowUpStartTime;

            public TransitionEntry(IAnimationTreeNode animation, float minReferenceTime, float maxReferenceTime, float transitionStartTime, float followUpStartTime)
            {
                Animation = animation;
                MinReferenceTime = minReferenceTime;
                MaxReferenceTime = maxReferenceTime;
                TransitionStartTime = transitionStartTime;
                FollowUpStartTime = followUpStartTime;
            }

            public string AnimationName { get {
                if(Animation != null)
                {
                    if(Animation is AnimationTreeLeaf)
                    {
                        return (Animation as AnimationTreeLeaf).AnimationRef;
                    }
                    else
                    {
                        return Animation.GetType().ToString();
                    }
                }
                else
                {
                    // An entry with no animation is named "NONE" in the log messages.
                    return "NONE";
                }
            }}
        }

        private List<TransitionEntry> _transitionSet = new List<TransitionEntry>();

        public AnimationTransitionSet(UnityEngine.Animation anim)
            : base(anim)
        { }

        public void AddTransition(IAnimationTreeNode animation, float referenceTime)
        {
            // A single reference time gives a zero-width window. FindMatchingTransition still
            // catches it, because it tests against a whole frame's span.
            _transitionSet.Add(new TransitionEntry(animation, referenceTime, referenceTime, 0, 0));
        }

        public void AddTransition(IAnimationTreeNode animation, float minReferenceTime, float maxReferenceTime)
        {
            _transitionSet.Add(new TransitionEntry(animation, minReferenceTime, maxReferenceTime, 0, 0));
        }

        private TransitionEntry FindMatchingTransition(float referenceTime)
        {
            // The window covers the time that passed since the last frame. Example: reference 0.51
            // with deltaTime 0.02 gives [0.49, 0.51], which overlaps an entry at 0.5.
            float minTime = referenceTime - Time.deltaTime;
            float maxTime = referenceTime;

            foreach (TransitionEntry t in _transitionSet)
            {
                // Overlap test between the two ranges. Entries are checked in the order they were
                // added and the first hit wins.
                if (t.MaxReferenceTime >= minTime && t.MinReferenceTime <= maxTime) {
                    return t;
                }
            }

            return null;
        }

        public override bool IsTransitionPossible(IAnimationTreeNode prev)
        {
            if (FindMatchingTransition(prev.GetCurrentTime()) != null) return true;
            return false;
        }

        public override bool IsTransitionComplete()
        {
            if (_currentTransition == null) return false;
            // An entry without an animation completes at the first check, making it an instant cut
            // to the next state.
            if (_currentTransition.Animation == null) return true;
            return !_currentTransition.Animation.IsPlaying();
        }

        private TransitionEntry _currentTransition;

        public override void BeginTransition(IAnimationTreeNode current)
        {
            // Expects a match at this node's time, as checked by IsTransitionPossible. With no
            // match, _currentTransition is null and the log line below fails.
            _currentTransition = FindMatchingTransition(current.GetCurrentTime());
            Debug.Log("Start Transition " + _currentTransition.AnimationName);
            if (_currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetCurrentTime(_currentTransition.TransitionStartTime);
                _currentTransition.Animation.SetEnabled(true);
            }
        }

        public override void EndTransition(IAnimationTreeNode next)
        {
            Debug.Log("End Transition " + _currentTransition.AnimationName);
            // The next node starts at FollowUpStartTime before the caller enables it.
            next.SetCurrentTime(_currentTransition.FollowUpStartTime);
            if (_currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetEnabled(false);
            }
            _currentTransition = null;
        }

        public override float GetCurrentTime()
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                return _currentTransition.Animation.GetCurrentTime();
            }
            else return 0;
        }

        public override void SetCurrentTime(float time)
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetCurrentTime(time);
            }
        }

        public override void AddWeight(float parentWeight)
        {
            if(_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.AddWeight(parentWeight);
            }
        }

        public override void ClearWeight()
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.ClearWeight();
            }
        }

        public override void SetEnabled(bool enabled)
        {
            if(_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetEnabled(enabled);
            }
        }

        public override bool IsPlaying()
        {
            if(_currentTransition != null && _currentTransition.Animation != null)
            {
                return _currentTransition.Animation.IsPlaying();
            }
            return false;
        }
    }
}

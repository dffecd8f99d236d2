/*
 * Blend-tree nodes over a Unity Animation component; each node receives a weight from its parent.
 * AnimationMultiTweener splits that weight linearly between the two entries whose key values
 * bracket TweenValue. Before weighting, it sets every child to the latest child time so that
 * blended clips stay in step. Clearing, setting time and enabling are forwarded to every child,
 * and IsPlaying is true if any child plays.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public abstract class IAnimationTreeNode
    {
        protected UnityEngine.Animation _anim;
        public IAnimationTreeNode(UnityEngine.Animation anim) { _anim = anim; }

        public abstract void AddWeight(float parentWeight);
        public abstract void ClearWeight();

        public abstract float GetCurrentTime();
        public abstract void SetCurrentTime(float time);

        public abstract void SetEnabled(bool enabled);
        public abstract bool IsPlaying();
    }

    public class AnimationMultiTweener : IAnimationTreeNode
    {
        /// <summary>
        /// Key position to blend at. It must lie between the smallest and largest entry values;
        /// otherwise AddWeight logs an error and adds no weight.
        /// </summary>
        public float TweenValue = 0;

        public AnimationMultiTweener(UnityEngine.Animation anim)
            : base(anim)
        {
        }

        public class TweenEntry
        {
            public IAnimationTreeNode Node;
            public float Value;
        }
        protected  List<TweenEntry> _tweenEntries = new List<TweenEntry>();

        /// <summary>
        /// Entries keep their insertion order; the values need not be sorted or unique.
        /// </summary>
        public TweenEntry Add(IAnimationTreeNode node, float value)
        {
            TweenEntry entry = new TweenEntry();
            entry.Node = node;
            entry.Value = value;
            _tweenEntries.Add(entry);
            return entry;
        }
        public override void ClearWeight()
        {
            foreach (TweenEntry entry in _tweenEntries)
            {
                entry.Node.ClearWeight();
            }
        }
        public override void AddWeight(float parentWeight)
        {
            SyncTime();

            TweenEntry left = null;
            TweenEntry right = null;

            foreach (TweenEntry entry in _tweenEntries)
            {
                // left is the entry with the largest value at or below TweenValue, and right is
                // the one with the smallest value at or above it; for equal values, the first
                // entry added wins.
                if(entry.Value <= TweenValue)
                {
                    if(left == null || entry.Value > left.Value )
                        left = entry;
                }
                if(entry.Value >= TweenValue)
                {
                    if(right == null || entry.Value < right.Value)
                        right = entry;
                }
            }
            
            if(left == null || right == null)
            {
                Debug.LogError("Multitweener misses sufficient Animation for TweenValue " + TweenValue);
                return;
            }
            // On an exact key match, left and right are the same entry, which receives the full
            // parent weight.
            if (left.Value == right.Value)
            {
                right.Node.AddWeight(parentWeight);
            }
            else
            {
                // Example: entries at 0 and 1, TweenValue 0.25 and parentWeight 1 give t = 0.25,
                // so left gets 0.75 and right gets 0.25.
                float t = (TweenValue - left.Value) / (right.Value - left.Value);
                left.Node.AddWeight((1 - t) * parentWeight);
                right.Node.AddWeight(t * parentWeight);
            }
        }

        /// <summary>
        /// Runs on every AddWeight: every child is set to the largest current time among them, with
        /// a floor of 0.
        /// </summary>
        void SyncTime()
        {
            float maxTime = 0;
            foreach(TweenEntry entry in _tweenEntries)
            {
                maxTime = Math.Max(entry.Node.GetCurrentTime(), maxTime);
            }
            foreach (TweenEntry entry in _tweenEntries)
            {
                entry.Node.SetCurrentTime(maxTime);
            }
        }

        public override float GetCurrentTime()
        {
            if (_tweenEntries.Count > 0)
            {
                // Reports the first entry's time, which matches all entries after SyncTime; with
                // no entries it returns 0.
                return _tweenEntries[0].Node.GetCurrentTime();
            }
            return 0;
        }

        public override void SetCurrentTime(float time)
        {
            foreach (TweenEntry entry in _tweenEntries)
            {
                entry.Node.SetCurrentTime(time);
            }
        }

        public override void SetEnabled(bool enabled)
        {
            foreach (TweenEntry entry in _tweenEntries)
            {
                entry.Node.SetEnabled(enabled);
            }
        }

        public override bool IsPlaying()
        {
            foreach (TweenEntry entry in _tweenEntries)
            {
                if (entry.Node.IsPlaying())
                    return true;
            }
            return false;
        }
    }
}

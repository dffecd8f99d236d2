/*
 * Makes this object's animation follow a master AbstractAnimationProvider. When the master starts
 * a clip, this object plays either its own clip with the same name or an override mapped to that
 * master name. Each frame, while the master plays the clip, its time is copied onto the local
 * clip.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Slave
{
    [RequireComponent(typeof(AbstractAnimationProvider))]
    public class SlaveAnimation : MonoBehaviour
    {
        [Serializable]
        public class SlaveAnimationOverride
        {
            public AnimationClip targetAnimation;
            public string masterAnimationName;
        }

        public AbstractAnimationProvider master;
        AbstractAnimationProvider _animation;

        public List<SlaveAnimationOverride> overrides;

        void Awake()
        {
            // Without a master, no event is registered and _animation stays unset.
            if (master == null)
            {
                Debug.LogWarning("Unable to enable Slave Animation: Master is missing!", this);
                return;
            }
            _animation = this.GetComponent<AbstractAnimationProvider>();
            master.RegisterAnimationStartedEvent(OnAnimationStarted);
        }

        void OnAnimationStarted(GameObject gameObject, AbstractAnimationProvider sender, string animationName)
        {
            if (_animation.HasAnimation(animationName))
            {
                StopCoroutine("PlayAnimationAsync");
                StartCoroutine(PlayAnimationAsync(animationName, animationName, sender));
            }

            // Launch override
            var o = overrides.Find((item) => item != null && item.masterAnimationName == animationName);
            if (o != null)
            {
                StopCoroutine("PlayAnimationAsync");
                StartCoroutine(PlayAnimationAsync(animationName, o.targetAnimation.name, sender));
            }

        }

        IEnumerator PlayAnimationAsync(string masterName, string targetName, AbstractAnimationProvider master)
        {
            _animation.PlayAnimation(targetName);
            // Runs once per frame until the master stops playing that clip.
            while (master.IsPlaying(masterName))
            {
                float t = master.GetTime(masterName);
                // The master's current time is forced onto the local clip, keeping the two in
                // step.
                _animation.ForceTime(targetName, t);
                yield return null;
            }
        }
    }
}

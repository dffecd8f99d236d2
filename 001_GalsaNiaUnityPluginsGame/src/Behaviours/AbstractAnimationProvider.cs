/*
 * The base MonoBehaviour for objects that play animations. Subclasses implement the abstract
 * playback, timing and visual-state operations. This class receives the SceneManager and
 * SoundManager through SetComponent and turns animation event strings into scene and sound
 * actions. SetAnimationEvent parses the string with AnimationEventUtil and, by its type, sends a
 * sequence event, toggles an object, attaches one object to another, or plays an event sound.
 * Scene actions are skipped when no SceneManager is set, and sounds when no SoundManager is set.
 * It also offers an animation-started event, which subclasses fire through RaiseAnimationStarted.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public abstract class AbstractAnimationProvider : MonoBehaviour, IApplicationComponentBehaviour<SceneManager>, IApplicationComponentBehaviour<SoundManager>
    {
        protected SceneManager _sceneManager;
        protected SoundManager _soundManager;

        /// <summary>
        /// Subscribers receive this game object, this provider and the animation name.
        /// </summary>
        public EventUtil<AnimationStartedEventHanlder> AnimationStarted = new EventUtil<AnimationStartedEventHanlder>();

        public abstract void PrepareAnimation(string name, bool playTransitionAnimation = true);
        public abstract bool CanPlayAnimation(string name);
        public abstract void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null);
        public abstract bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot);
        public abstract bool HasAnimation(string animationName);
        public abstract bool IsPlaying(string name);
        public abstract float GetTime(string name);
        public abstract void ForceTime(string name, float t);
        public abstract IEnumerable<string> GetAnimations();

        public abstract void SetVisualState(string name, bool force, ApplicationActionCompleteCallback onComplete);

        public abstract string[] GetVisualStatesInfo();

        public abstract void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler);

        #region IApplicationComponentBehaviour<SceneManager> Members

        /// <summary>
        /// Both SetComponent overloads only store the reference. Until each is called, its field is
        /// null and the matching actions in SetAnimationEvent are skipped.
        /// </summary>
        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
        }

        public void SetComponent(SoundManager component)
        {
            _soundManager = component;
        }

        #endregion

        #region IAnimationProvider Members
        /// <summary>
        /// Does nothing here; providers that can stop an animation override it.
        /// </summary>
        public virtual void CancelAnimation(string name)
        {
            //not supported by default
        }
        #endregion


        public void SetAnimationEvent(string eventData)
        {
            // The if has no braces, so only the log line below it, across the blank line, depends
            // on running in the editor.
            if (Application.isEditor)
    
                Debug.Log("[AnimEvent] <" + Time.frameCount + "> '" + eventData + "' (" + this.name + ")");

            if (_sceneManager == null)
            {
                Debug.LogWarning("Unable to handle AnimationEvent '" + eventData + "': SceneManager is not set!");
            }

            if (_sceneManager != null)
            { 
                // Loading only produces a log line; the event is still handled by the switch
                // below.
                if (_sceneManager.IsLoading || _sceneManager.Application.ApplicationState == ApplicationState.Loading)
                {
                    Debug.Log("Unable to handle AnimationEvent '" + eventData + "': currently loading");
                }
            }

            // Arguments are read by position. Staging uses argument 0 as the sequence event.
            // Visibility uses argument 0 as the object and argument 1 as a bool. Attachment uses
            // arguments 0 and 1. Sfx uses arguments 0 and 1 plus argument 2 as a number. Event
            // types without a case are ignored.
            var animEventParser = new AnimationEventUtil(eventData);

            switch (animEventParser.Type)
            {
                case AnimationEventUtil.AnimationEventType.Staging:
                    if (_sceneManager != null)
                    {
                        _sceneManager.Application.GameContext.SequencePlayer.SendSequenceEvent(animEventParser.GetArgument(0));
                    }
                    break;
                case AnimationEventUtil.AnimationEventType.Visibility:
                    if (_sceneManager != null)
                    {
                        _sceneManager.SetObjectEnabled(animEventParser.GetArgument(0), animEventParser.GetBoolArgument(1));
                    }
                    break;
                case AnimationEventUtil.AnimationEventType.Attachment:
                    if (_sceneManager != null)
                    {
                        _sceneManager.AttachObjectTo(animEventParser.GetArgument(0), animEventParser.GetArgument(1));
                    }
                    break;
                case AnimationEventUtil.AnimationEventType.Sfx:
                    if (_soundManager != null)
                    {
                        // float.Parse uses the invariant culture, so the third argument is read
                        // the same way on every machine.
                        _soundManager.PlayEventSound(animEventParser.GetArgument(0), animEventParser.GetArgument(1), float.Parse(animEventParser.GetArgument(2), CultureInfo.InvariantCulture), null);
                    }
                    break;
            }
        }

        public void PlaySound(string eventName)
        {
        }

        /// <summary>
        /// Works on the object's legacy Animation component: it stops every playing clip, then
        /// samples the named clip at the given time. If the name is null or no clip has that name,
        /// Sample() applies the component's current state instead.
        /// </summary>
        public void SetAnimationFrame(string animationName, float time)
        {
            this.animation.Stop();
            AnimationClip clip = null;
            if (animationName != null)
            {
                clip = this.animation.GetClip(animationName);
            }

            if (clip != null)
            {
                (this.animation.gameObject).SampleAnimation(clip, time);
            }
            else
            {
                this.animation.Sample();
            }
        }

        public void RegisterAnimationStartedEvent(AnimationStartedEventHanlder handler)
        {
            this.AnimationStarted += handler;
        }

        public void UnregisterAnimationStartedEvent(AnimationStartedEventHanlder handler)
        {
            this.AnimationStarted -= handler;
        }

        protected void RaiseAnimationStarted(string animationName)
        {
            this.AnimationStarted.Invoke(this.gameObject, this, animationName);
        }

        /// <summary>
        /// The defaults report no local animation and no clip; subclasses that keep local clips
        /// override these.
        /// </summary>
        public virtual bool IsLocalAnimation(string animationName)
        {
            return false;
        }

        public virtual bool GetAnimation(string name, out AnimationClip clip, out AnimationReference refenrece)
        {
            clip = null;
            refenrece = null;
            return false;
        }

        internal virtual bool IsPlayingLocalAnimation()
        {
            return false;
        }
    }
}

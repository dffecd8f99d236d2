/*
 * Declares an internal status-setting interface and the delegate signatures for animation provider
 * events: animation started, no active animation, visual state changed and animation event set.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    internal interface ISetStatusBySceneObject
    {
        void SetStatus(bool status);
    }

    public delegate void AnimationStartedEventHanlder(GameObject gameObject, AbstractAnimationProvider sender, string animationName);
    public delegate void NoActiveAnimationEventHandler(AbstractAnimationProvider sender);

    public delegate void VisualStateChangedEventHandler(AbstractAnimationProvider sender, string newState);

    public delegate void AnimationEventSetEventHandler(GameObject gameObject, string eventName);
}

/*
 * Runs a sequence animation step on a scene object looked up by SceneObjectId through the
 * application's scene manager. PrepareActivation warms up the animation, and MayActivate asks the
 * object whether it can play it, using the base answer when the object is missing. Start plays it
 * and finishes when the provider calls back, whatever the result. SetApplication must run before
 * any of these, since _application is used unchecked.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityAnimationAction : GalsaNia.Game.Core.Assets.Sequence.Actions.AnimationAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Make transition animations ready, so that playing this animation will start directly.
        /// Warm up this animation.
        /// </summary>
        public override void PrepareActivation()
        {
            GalsaNia.UnityPlugins.Game.SceneObjects.SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);

            if (sceneObject != null)
            {
                sceneObject.PrepareAnimation(AnimationName, true);
            }
        }

        public override bool MayActivate()
        {
            GalsaNia.UnityPlugins.Game.SceneObjects.SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);

            if (sceneObject != null)
            {
                return sceneObject.CanPlayAnimation(AnimationName);
            }
            else
            {
                return base.MayActivate();
            }
        }

        protected override void Start()
        {
            GalsaNia.UnityPlugins.Game.SceneObjects.SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);

            if (sceneObject != null)
            {
                // Done is set for any result, including Failed, so a failed animation does not
                // stall the sequence.
                sceneObject.PlayAnimation(AnimationName, Force, delegate(ApplicationActionResult callback)
                {
                    Done = true;
                });
            }
            else
            {
                Debug.Log("Unable to find SceneObject '" + SceneObjectId + "'");
                // A missing object ends the action at once so the sequence can continue.
                Done = true;
            }
        }
    }
}

/*
 * Moves a character and plays an animation, starting the work during PrepareActivation rather than
 * Start. MayActivate stays false until the animation-started event fires, so the sequence waits
 * for the animation to begin. Done is set when the animation finishes, or immediately if the
 * character refuses the request. Abort asks the character to cancel before the base abort runs.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.Behaviours;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveAndPlayAction : GalsaNia.Game.Core.Assets.Sequence.Actions.MoveAndPlayAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private bool _mayActivate = false;
        

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        public override void PrepareActivation()
        {
            // Cleared on each preparation so a previous run's start event does not allow
            // activation.
            _mayActivate = false;
            SceneCharacter character = _application.SceneManager.GetCharacter(MovingCharacterAsset.AssetId);
            if (character != null)
            {
                // A false return means the move-and-play could not be started, so the action is
                // finished rather than left waiting.
                if (!character.MoveToAndPlayAnimation(AnimationName, OnAnimationDone, OnAnimationStarted))
                    Done = true;

            }
        }

        void OnAnimationStarted(GameObject gameObject, AbstractAnimationProvider sender, string animationName)
        {
            // Unsubscribes itself so only the first start event counts.
            sender.UnregisterAnimationStartedEvent(OnAnimationStarted);
            _mayActivate = true;
        }

        void OnAnimationDone( ApplicationActionResult result)
        {
            Done = true;
        }

        public override bool MayActivate()
        {
            return _mayActivate;
        }

        public override void Abort()
        {
            SceneCharacter character = _application.SceneManager.GetCharacter(MovingCharacterAsset.AssetId);
            if (character != null)
            {
                character.AbortMoveToAndPlayAnimation(AnimationName);
                
            } 
            base.Abort();
            
        }
    }
}

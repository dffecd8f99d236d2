/*
 * Makes a character focus on a target scene object. When the character is missing, the action logs
 * and finishes. When only the target is missing, the character stops focusing and the action
 * finishes. Otherwise, Update ends the action once the character is idle or playing a special
 * animation.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityFocusAction : GalsaNia.Game.Core.Assets.Sequence.Actions.FocusAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private SceneObjects.SceneCharacter _character;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            _character = _application.SceneManager.GetCharacter(Character);
            SceneObjects.SceneObjectBase target = _application.SceneManager.GetObject(Target);

            if (_character != null && target != null)
            {
                _character.Focus(target, TurnAllowed);
            }
            else
            { 
                if(_character == null)
                {
                    Debug.LogWarning("unable to find character!");
                    // Done is set again after this block; either assignment is enough to finish.
                    Done = true;
                }

                if(target == null && _character != null)
                    _character.Unfocus();
                
                Done = true;
            }
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // The check runs after the base update on every tick, so finishing depends on the
            // character's state rather than on a callback.
            if (_character.IsIdle || _character.IsPlayingSpecialAnimation)
            {
                Done = true;
            }
        }
    }
}

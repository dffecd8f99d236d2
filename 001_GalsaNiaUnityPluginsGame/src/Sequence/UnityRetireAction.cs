/*
 * Makes a character retire for the avatar character and, when blocking, waits until that character
 * is idle before finishing. Start resolves both characters, Update polls the idle flag, and
 * Complete drops the character reference.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;
    using GalsaNia.UnityPlugins.Game.SceneObjects;
    using UnityEngine;

    public class UnityRetireAction : RetireAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private bool _targetReached;
        private SceneCharacter _character;

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        protected override void Start()
        {
            this._targetReached = false;
            this._character = this._application.SceneManager.GetCharacter(base.Character);
            SceneCharacter avatarCharacter = this._application.SceneManager.GetAvatarCharacter();
            if ((this._character != null) && (avatarCharacter != null))
            {
                this._character.RetireFor(avatarCharacter);
            }
            else
            {
                // If either character is missing, the action is finished at once.
                Debug.LogWarning("unable to find character!");
                base.Done = true;
            }
            // Non-blocking actions finish right away and leave the retire to run on its own.
            if (!base.Blocking)
            {
                base.Done = true;
            }
        }

        public override void Update(int milliseconds)
        {
            // Idle is taken as the sign that the retire movement has ended.
            if (this._character.IsIdle)
            {
                base.Done = true;
            }
            base.Update(milliseconds);
        }

        protected override void Complete()
        {
            base.Complete();
            this._character = null;
        }
    }
}

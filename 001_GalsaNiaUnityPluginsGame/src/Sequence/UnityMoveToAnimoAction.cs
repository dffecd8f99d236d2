/*
 * Moves a scene character to the origin of a named animation and keeps the action running until
 * the move callback has fired and the character is idle again. Start reads the application, so
 * SetApplication must run first.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveToAnimoAction : MoveToAnimoAction, IUnityAction
    {
        private AbstractGameApplication _application;

        private SceneCharacter _character;
        /// <summary>
        /// Set only by the move callback; Update needs both this flag and IsIdle before it marks
        /// the action done.
        /// </summary>
        private bool _targetReached;


        #region IUnityAction members
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }
        #endregion // IUnityAction members

        protected override void Start()
        {
            _targetReached = false;

            _character = _application.SceneManager.GetCharacter(MovingCharacterAsset.AssetId);
            // A character the scene manager cannot find ends the action at once, so the sequence
            // does not stall on it.
            if(_character != null)
            {
                _character.MoveToAnimationOrigin(AnimationName, delegate (ApplicationActionResult callback) {
                    _targetReached = true;
                });
            }
            else
            {
                UnityEngine.Debug.Log("unable to find character!");
                Done = true;
                return;
            }
        }

        public override void Update(int milliseconds)
        {
            // When Start found no character this flag stays false, so the short-circuit keeps
            // _character from being dereferenced.
            if (_targetReached && _character.IsIdle) {
                Done = true;
            }

            base.Update(milliseconds);
        }

        protected override void Complete()
        {
            // Clearing both fields lets the same action instance start fresh if it runs again.
            _targetReached = false;
            _character = null;

            base.Complete();
        }
    }
}

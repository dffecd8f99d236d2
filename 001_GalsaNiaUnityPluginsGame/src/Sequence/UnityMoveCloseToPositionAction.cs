/*
 * Moves a character to within DistanceTolerance of a position object's move position. The
 * completion callback finishes the action for any result. A missing character or position logs a
 * warning and finishes at once. Abort runs the base abort first and then stops the character's
 * movement.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveCloseToPositionAction : GalsaNia.Game.Core.Assets.Sequence.Actions.MoveCloseToPositionAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            SceneObjects.SceneCharacter character = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            SceneObjects.SceneObjectBase pos = _application.SceneManager.GetObject(Position);

            if (character != null)
            {
                if (pos != null)
                {
                    // GetMovePosition uses the MoveTarget-tagged child when present, otherwise the
                    // object's root position.
                    character.MoveCloseTo(pos.GetMovePosition(), this.DistanceTolerance, OnMoveCloseToComplete);
                }
                else
                {
                    Debug.LogWarning("unable to find position '" + Position + "'");
                    Done = true;
                }
            }
            else
            {
                Debug.LogWarning("unable to find character!");
                Done = true;
            }
            
        }

        public override void Abort()
        {
            base.Abort();

            SceneObjects.SceneCharacter character = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            if (character != null)
                character.StopMove();
        }

        /// <summary>
        /// Finishes for any result, so a failed move does not stall the sequence.
        /// </summary>
        void OnMoveCloseToComplete(ApplicationActionResult result)
        {
            Done = true;
        }

    }
}

/*
 * Moves a character precisely onto a position object's move transform, matching both position and
 * rotation. Start resets the arrival flag and issues the move; the callback sets the flag for any
 * result. Update finishes once the flag is set and the character is idle. A missing character,
 * position or transform logs a warning and finishes at once.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveToPositionAction : GalsaNia.Game.Core.Assets.Sequence.Actions.MoveToPositionAction, IUnityAction
    {
        private AbstractGameApplication _application;
        bool _targetReached;
        SceneCharacter _character;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            // Reset before the move so a flag left from an earlier run cannot end this one early.
            _targetReached = false;

            _character = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            if(_character != null)
            {
                SceneObjectBase pos = _application.SceneManager.GetObject(Position);
                if (pos != null)
                {
                    Transform moveTransform = pos.GetMoveTransform();
                    if (moveTransform != null)
                    {
                        _character.MovePreciseTo(moveTransform.position, moveTransform.rotation, callback => { _targetReached = true; });
                        // Returns here so the warning and Done below apply only to failed lookups.
                        return;
                    }
                }
                Debug.LogWarning("unable to find position '" + Position + "'");
                Done = true;
            }
            else
            {
                Debug.LogWarning("unable to find character!");
                Done = true;
            }
        }

        public override void Update(int milliseconds)
        {
            // Checked before the base update, so Done is already set when the base update runs.
            if (_targetReached && _character.IsIdle)
                Done = true;

            base.Update(milliseconds);
        }

        protected override void Complete()
        {
            // Calls the base first, then clears the per-run fields.
            base.Complete();
            _targetReached = false;
            _character = null;
        }
    }
}

/*
 * Walks the acting character to the scene object of the owner sequence's target item. Start runs a
 * chain of guards, and each one finishes the action when the sequence, target item, character,
 * item asset or scene object is missing. An item already in the inventory stops the character and
 * ends the action without moving. Otherwise the character moves within Tolerance of the target's
 * move position and focuses it with turning allowed. Update ends the action once the move callback
 * has fired and the character is idle, or as soon as the character is not mobile.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveToInteractionTagetAction : GalsaNia.Game.Core.Assets.Sequence.Actions.MoveToInteractionTargetAction, IUnityAction
    {
        private AbstractGameApplication _application;
        SceneCharacter _char;
        bool _targetReached;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            if (OwnerSequence == null || OwnerSequence.TargetItem == null)
            {
                Done = true;
                return;
            }

            _char = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            if (_char == null)
            {
                Debug.LogWarning("Avatar not Found!");
                Done = true;
                return;
            }

            ItemAsset ownerItem = OwnerSequence.TargetItem.ReferencedAsset as ItemAsset;

            if (ownerItem == null)
            {
                Debug.LogWarning("OwnerItem not Found!");
                Done = true;
                return;
            }

            // An item already held has no scene position to walk to, so any current movement is
            // stopped and the action ends.
            if (context.Inventory.Contains(ownerItem))
            {
                _char.StopMove();
                Done = true;
                return;
            }


            SceneObjectBase targetSceneObject = _application.SceneManager.GetObject(ownerItem.Id);

            if (targetSceneObject == null)
            {
                Debug.LogWarning("Target not Found!");
                Done = true;
                return;
            }

            // The callback only records arrival; finishing waits for Update to see the character
            // idle as well.
            _char.MoveCloseTo(targetSceneObject.GetMovePosition(), Tolerance, delegate(ApplicationActionResult result)
            {
                _targetReached = true;
            });

            _char.Focus(targetSceneObject, true);
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);
            
            // A character that is not mobile ends the action even before the target is reached.
            if ((_targetReached && _char.IsIdle)
            || !_char.IsMobile)
            {
                Done = true;
            }
        }

        /// <summary>
        /// Clears the per-run fields so a reused action starts fresh; the base Complete is not
        /// called here.
        /// </summary>
        protected override void Complete()
        {
            _char = null;
            _targetReached = false;
        }
    }
}

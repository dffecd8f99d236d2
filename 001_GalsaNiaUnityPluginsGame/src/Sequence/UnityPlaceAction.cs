/*
 * Places a character directly at a position object's move transform, which is the
 * MoveTarget-tagged child or else the object's root. A missing character or position is ignored
 * without a message, and Done is not set in this class.
 */
using UnityEngine;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlaceAction : GalsaNia.Game.Core.Assets.Sequence.Actions.PlaceAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            SceneObjects.SceneCharacter character = _application.SceneManager.GetCharacter(Character);
            SceneObjects.SceneObjectBase pos = _application.SceneManager.GetObject(Position);

            if (character != null && pos != null)
            {
                Transform moveTransform = pos.GetMoveTransform();
                if(moveTransform != null)
                    character.PlaceAt(moveTransform);
            }
        }

    }
}

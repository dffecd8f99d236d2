/*
 * Snaps a character, looked up by SceneObjectId, to the position of a named animation. A character
 * that cannot be found is skipped silently, and the base Start runs either way, leaving completion
 * to the base class.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlaceAtAnimoAction : PlaceAtAnimoAction, IUnityAction
    {
        private AbstractGameApplication _application;

        #region IUnityAction members
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }
        #endregion // IUnityAction members

        protected override void Start()
        {
            SceneCharacter character = _application.SceneManager.GetCharacter(SceneObjectId);
            if(character != null)
                character.PlaceAtAnimation(AnimationName);

            base.Start();
        }
    }
}

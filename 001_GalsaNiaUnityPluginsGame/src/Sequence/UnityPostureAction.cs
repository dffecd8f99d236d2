/*
 * Sets the posture of the character named by Character when the action starts. A character the
 * scene manager cannot resolve is skipped without logging. Start needs the application reference
 * from SetApplication.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPostureAction : PostureAction, IUnityAction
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
            SceneCharacter character = _application.SceneManager.GetCharacter(Character);
            if (character != null)
                character.SetPosture(Posture);
        }
    }
}

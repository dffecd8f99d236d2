/*
 * Holds a sequence until a scene has loaded. Start does nothing; the check runs on every Update
 * after the base update.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityWaitSceneAction : WaitSceneAction, IUnityAction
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
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // Example: with SceneId "any", the first Update after SceneManager.LoadedScene becomes
            // non-empty ends the wait.
            if (SceneId == "any")
            {
                // "any" checks that a new scene was loaded, does not check activeScene
                if (!string.IsNullOrEmpty(_application.SceneManager.LoadedScene))
                {
                    Done = true;
                }
                return;
            }

            // For a specific id, both the game context's current scene and the scene manager's
            // loaded scene must equal SceneId, so the logical switch alone does not end the wait.
            Scene scene = _application.GameContext.CurrentScene;
            if (scene != null && scene.Id == SceneId)
            {
                if (_application.SceneManager.LoadedScene == SceneId)
                {
                    Done = true;
                }
            }
        }
    }
}

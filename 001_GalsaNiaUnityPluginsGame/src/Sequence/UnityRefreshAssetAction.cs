/*
 * Asks the scene manager to refresh the scene object named by SceneObjectId.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityRefreshAssetAction : RefreshAssetAction, IUnityAction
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
            // The base Start runs first, and the refresh follows it.
            base.Start();
            _application.SceneManager.RefreshSceneObject(SceneObjectId);
        }
    }
}

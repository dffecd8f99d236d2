/*
 * Switches a scene object to a named visual state, optionally forced. The action finishes when the
 * object reports through its callback that the change is complete.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityVisualStateAction : VisualStateAction, IUnityAction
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
            SceneObjectBase sceneObj = _application.SceneManager.GetObject(SceneObjectId);

            // An unresolved object logs a warning and ends the action, so the sequence does not
            // wait on a callback that can never come.
            if (sceneObj == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("SceneObject '{0}' cannot be resolved", SceneObjectId));
                Done = true; return;
            }

            sceneObj.SetVisualState(VisualState, Force, delegate(ApplicationActionResult result) {
                Done = true;
            });
        }
    }
}

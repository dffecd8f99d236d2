/*
 * Start only logs a warning that this action is no longer supported. It does not act on the scene,
 * and Done is not set in this class.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityNavMeshAction : GalsaNia.Game.Core.Assets.Sequence.Actions.NavMeshAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            Debug.LogWarning("The NavMesh action is no longer supported!");
        }
    }
}

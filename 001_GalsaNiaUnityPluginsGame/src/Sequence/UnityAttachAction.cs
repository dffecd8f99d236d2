/*
 * Attaches a scene object to the attachment target named by AttachmentId, after the base start
 * logic runs; a missing object only logs a warning.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityAttachAction : GalsaNia.Game.Core.Assets.Sequence.Actions.AttachAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();

            SceneObjects.SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);

            if (sceneObject != null)
            {
                // Attaches with no delay and no callback; Done is not set in this class.
                sceneObject.AttachTo(AttachmentId);
            }
            else
            {
                Debug.LogWarning("unable to find attachment subject '" + SceneObjectId + "'");
            }
        }
    }
}

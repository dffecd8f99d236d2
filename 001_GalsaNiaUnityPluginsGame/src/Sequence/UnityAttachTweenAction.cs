/*
 * Sequence action that attaches a scene object to an attachment point over the configured
 * transition duration, through the application's scene manager. The application is injected
 * through SetApplication, which must run before Start.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;
    using GalsaNia.UnityPlugins.Game.SceneObjects;

    /// <summary>
    /// Completes when the attach callback fires, whatever its result, or at once when the object
    /// is missing.
    /// </summary>
    public class UnityAttachTweenAction : AttachTweenAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        protected override void Start()
        {
            base.Start();
            SceneObjectBase @object = this._application.SceneManager.GetObject(base.SceneObjectId);
            if (@object == null)
            {
                base.Done = true;
                return;
            }
            @object.AttachTo(base.AttachmentId, base.TransitionDuration, delegate (ApplicationActionResult result) {
                base.Done = true;
            });
        }

        /// <summary>
        /// Adds nothing beyond the base update; completion comes only from Done being set in Start
        /// or in the attach callback.
        /// </summary>
        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);
        }
    }
}

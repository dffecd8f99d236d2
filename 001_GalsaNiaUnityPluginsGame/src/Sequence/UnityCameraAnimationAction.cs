/*
 * A sequence action that plays its camera shot through the application's camera manager and marks
 * itself done when playback completes.
 */
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityCameraAnimationAction : CameraAnimationAction, IUnityAction
    {
        private AbstractGameApplication application;

        public void SetApplication(AbstractGameApplication application)
        {
            this.application = application;
        }

        protected override void Start()
        {
            // SetApplication has to be called before Start, or the application field is null. Done
            // is set whatever result the callback reports.
            application.CameraManager.PlayShotAnimation(Shot, delegate(ApplicationActionResult result)
            {
                Done = true;
            }, true);
        }
    }
}

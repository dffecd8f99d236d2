/*
 * Switches the camera to this action's shot through the application's camera manager, and marks
 * the action done when the switch calls back, whatever its result.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityShotAction : ShotAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            // Needs SetApplication first, as the factory does when it builds this action.
            _application.CameraManager.SwitchShot(Shot, Tween, (ApplicationActionResult result) =>
            {
                Done = true;
            }, true);
        }

    }
}

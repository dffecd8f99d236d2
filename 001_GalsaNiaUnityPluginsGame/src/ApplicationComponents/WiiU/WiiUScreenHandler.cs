/*
 * Lets the player swap which of two displays shows the main view. It keeps a main and a secondary
 * display index, 0 and 1 at start, and registers SwitchScreens for the switch-screens input
 * action. A switch sends the primary GUI camera, the current shot camera and the book camera to
 * the main index, and the secondary GUI camera to the other. OnShotChanged and
 * OnApplicationStateChanged put cameras that appear later on the current main display, so an
 * earlier swap still holds.
 */
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU {
    [RequireApplicationComponent(typeof(InputManager))]
    public class WiiUScreenHandler : AbstractApplicationComponent {
        private WiiUGameApplication _application;
        private Camera _currentCamera;
        private int _mainScreen = 0;
        private int _secondaryScreen = 1;

        public WiiUScreenHandler(WiiUGameApplication application) : base(application) {
            _application = application;
        }

        public override void Init() {
            Application.InputManager.RegisterAction(InputAction.SwitchScreensAction, SwitchScreens, 50);
            base.Init();
        }

        public override void OnShotChanged(SceneCamera newShot) {
            _currentCamera = newShot.Camera;
            // A shot without a camera leaves _currentCamera null, which SwitchScreens then skips.
            if (_currentCamera != null) {
                _currentCamera.targetScreenIndex = _mainScreen;
            }
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
            if (newState == ApplicationState.IngameMenu && _application.BookMenuViewManager.Book.BookCam != null) {
                _application.BookMenuViewManager.Book.BookCam.targetScreenIndex = _mainScreen;
            }
        }

        public bool SwitchScreens(InputAction type, InputManager.InputState state, bool handled) {
            // Only the Down state toggles, so one press swaps once; other states leave all targets
            // unchanged.
            if (state == InputManager.InputState.Down) {
                if(_mainScreen == 0) {
                    _mainScreen = 1;
                    _secondaryScreen = 0;
                }
                else {
                    _mainScreen = 0;
                    _secondaryScreen = 1;
                }
                _application.GuiSystem.GuiCamera.targetScreenIndex = _mainScreen;
                _application.SecondaryGuiSystem.GuiCamera.targetScreenIndex = _secondaryScreen;
                if (_currentCamera != null) {
                    _currentCamera.targetScreenIndex = _mainScreen;
                }
                if (_application.BookMenuViewManager.Book.BookCam != null) {
                    _application.BookMenuViewManager.Book.BookCam.targetScreenIndex = _mainScreen;
                }
            }
            // Returns false on every call, whatever the state.
            return false;
        }
    }
}

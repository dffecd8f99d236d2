/*
 * A second GUI system that renders to display index 1. It reuses the base setup steps but leaves
 * out the curtain and the controller-vector subscription. Its update loop is the base loop without
 * the curtain, and its scene-change hooks are empty, so it never blocks or fades a scene change.
 */
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU {
    public class SecondaryGuiSystem : GuiSystem {
        WiiUGameApplication _application;
        Label _label;
        
        public SecondaryGuiSystem(WiiUGameApplication application) :
            base(application) {
                _application = application;
            }

        public override void Init() {
            InitGameObject();
            InitSettings();
            InitCamera();
            InitScreen();
            InitSafeFrame();
            UpdateSettings();
            // Marks the component ready directly instead of calling GuiSystem.Init, which would
            // also create the curtain and attach controller input.
            SetInitialized();
        }

        protected override void InitGameObject() {
            base.InitGameObject();
            _guiSystemGO.name = "SecondaryGuiSystem";
        }

        protected override void InitCamera() {
            base.InitCamera();
            _guiCam.targetScreenIndex = 1;
        }

        public override void OnUpdate() {
            UpdateDeltaTime();
            UpdateSettings();
            UpdatePicking();
            _guiScreen.Update(_deltaTime);
            _guiScreen.Render();
        }

        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
        }

        public override void OnSceneChange(SceneChangeRequest request) {
        }

        public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
        }
    }
}

/*
 * Provides a debug page that lists every ShotIdentifier in the scene as a selectable option and
 * switches the camera to the chosen shot. The CameraManager arrives through SetComponent. The
 * option list is rebuilt after each scene change. Choosing an option plays the shot's animation
 * for animated shots and switches directly otherwise; nothing happens until a CameraManager has
 * been set.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    class CameraDebugMode : DebugMode
    {
        public override string Name { get { return "Camera"; } }
        public override string Description
        {
            get
            {
                // Reports the current shot only when both the manager and its current camera
                // exist.
                if (_camMgr != null && _camMgr.CurrentCamera != null)
                    return "Camera: " + _camMgr.CurrentCamera.ShotName;
                else
                    return "Camera: No Camera";
            }
        }

        GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager _camMgr;

        private OptionsCollection _options = new OptionsCollection();

        public CameraDebugMode(DebugView view) : base(view)
        {
        }
        public override void Update()
        {
            _options.Update();
        }

        public override void SetComponent(AbstractApplicationComponent component)
        {
            // Only a CameraManager is kept here; every component, including that one, is also
            // passed to the base.
            if (component is GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager)
                _camMgr = component as GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager;

            base.SetComponent(component);
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            // Clearing first means shots from the previous scene are never offered.
            _options.Clear();
            foreach (ShotIdentifier ident in GameObject.FindObjectsOfType<ShotIdentifier>())
            {
                // The local copy gives each lambda its own identifier, so every option targets its
                // own shot.
                ShotIdentifier identLocal = ident;
                _options.AddOption(ident.shotName, () => SetShot(identLocal.shotName, identLocal.IsAnimated));
            }

            base.OnSceneChanged(request);
        }

        private void SetShot(string name, bool isAnimated)
        {
            // Without a manager the selection is ignored silently.
            if (_camMgr != null)
            {
                if (isAnimated)
                    _camMgr.PlayShotAnimation(name);
                else
                    _camMgr.SwitchShot(name);
            }
        }

        public override void PrintContent()
        {
            _options.PrintContent();
        }
    }
}

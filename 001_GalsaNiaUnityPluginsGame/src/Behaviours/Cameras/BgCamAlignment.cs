/*
 * Turns this camera each frame to face the same direction as the CameraManager's current camera
 * while keeping its own position. It does nothing until SetComponent supplies a manager that has a
 * current camera.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GalsaNia/Camera/Alignment")]
    public class BgCamAlignment : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
    {
        private CameraManager _camMgr;

        public void Update()
        {
            if (_camMgr != null && _camMgr.CurrentCamera != null)
            {
                var mainCamera = _camMgr.CurrentCamera.GameObject;
                base.gameObject.camera.transform.LookAt(base.gameObject.transform.position + mainCamera.transform.forward);
            }
        }

        public void SetComponent(CameraManager component)
        {
            _camMgr = component;
        }
    }
}

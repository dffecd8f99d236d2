/*
 * Keeps the object 5 units in front of the current camera each frame and turns it so its forward
 * axis points back toward the camera in the horizontal plane.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    public class WhooshBehaviour : MonoBehaviour {
        void Update() {
            if(AbstractGameApplication.Instance.CameraManager.CurrentCamera == null) {
                return;
            }

            Camera cam = AbstractGameApplication.Instance.CameraManager.CurrentCamera.Camera;
            this.transform.position = cam.transform.position + cam.transform.forward * 5f;
            Vector3 forwardXZ = cam.transform.forward;
            forwardXZ.y = 0f;
            forwardXZ.Normalize();
            this.transform.LookAt(this.transform.position - forwardXZ, Vector3.up);
        }
    }
}

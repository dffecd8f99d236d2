/*
 * Turns its object each frame to face a camera. It uses the explicitly assigned camera first and
 * otherwise the camera manager's current camera, with the manager handed in through SetComponent.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras {
    [AddComponentMenu("Example Studio/Camera/Billboard")]
    internal class Billboard : MonoBehaviour, IApplicationComponentBehaviour<CameraManager> {
        public Camera              referenceCamera;
        public Vector3             upVector       = Vector3.up;
        public bool                DirectLookAt   = false;

        private CameraManager      mgr;

        public void Update() {
            var             camera = referenceCamera;

            // The assigned referenceCamera wins; the manager is only a fallback and may not have
            // been set yet.
            if (camera == null && mgr != null && mgr.CurrentCamera != null) {
                camera = mgr.CurrentCamera.Camera;
            }

            if (camera != null)  {
                // Takes the camera's up direction, so the billboard rolls along with the camera.
                var up = camera.transform.rotation * Vector3.up;
                if (DirectLookAt) {
                    transform.LookAt(camera.transform, up);

                    // rotate billboard by -90° (to align it to look straight into the lens)
                    Quaternion  q       = Quaternion.FromToRotation(transform.rotation*Vector3.up, Vector3.up);
                    transform.rotation  = q*transform.rotation;
                }
                else {
                    // Faces along the camera's backward axis instead of toward its position, so
                    // every billboard gets the same orientation wherever it is on screen.
                    var target = transform.position + camera.transform.rotation * Vector3.back;
                    transform.LookAt(target, up);
                }
            }
        }

        public void SetComponent(CameraManager component) {
            mgr = component;
        }
    }
}

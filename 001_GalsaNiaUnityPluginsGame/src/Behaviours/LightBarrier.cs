/*
 * Draws a light-barrier overlay with an extra camera. Start creates a camera that draws one
 * culling-mask layer over the existing image using a replacement shader. Each Update aligns that
 * camera with the CameraManager's current camera and publishes the barrier's position, facing and
 * settings as global shader values. Update does nothing until SetComponent supplies the
 * CameraManager.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class LightBarrier : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
    {
        Camera lightBarrierCamera;

        CameraManager cameraManager;

        public Color barrierColor;
        public float sharpness;
        public float radius;
        public float radiusSharpness;
        public float extrusion;

        public void Start() {
            GameObject go = new GameObject();
            go.name = "lightBarrierCamera";
            lightBarrierCamera = go.AddComponent<Camera>();
            lightBarrierCamera.cullingMask = 4096;
            // Not clearing, plus a depth of 10, makes this camera draw on top of the output of
            // cameras with lower depth.
            lightBarrierCamera.clearFlags = CameraClearFlags.Nothing;
            lightBarrierCamera.depth = 10;

            Shader shader = Shader.Find("KA Special/Light Barrier");
            // An empty replacement tag renders every object in the mask with this shader.
            lightBarrierCamera.SetReplacementShader(shader, "");
        }

        public void Update() {
            if(lightBarrierCamera == null)
                return;

            if(cameraManager == null)
                return;

            // Update only runs while the component is enabled, so this turns the camera back on
            // after OnDisable switched it off.
            lightBarrierCamera.enabled = enabled;

            Camera cam = cameraManager.CurrentCamera.Camera;
            lightBarrierCamera.worldToCameraMatrix = cam.worldToCameraMatrix;
            lightBarrierCamera.projectionMatrix = cam.projectionMatrix;

            Shader.SetGlobalVector("_LightBarrierCenter", transform.position);
            Shader.SetGlobalVector("_LightBarrierNormal", transform.forward);
            Shader.SetGlobalVector("_LightBarrierColor", barrierColor);
            Shader.SetGlobalFloat("_LightBarrierSharpness", sharpness);
            Shader.SetGlobalFloat("_LightBarrierRadius", radius);
            Shader.SetGlobalFloat("_LightBarrierRadiusSharpness", radiusSharpness);
            Shader.SetGlobalFloat("_LightBarrierExtrusion", extrusion);
        }
        
        public void OnDisable() {
            if(lightBarrierCamera != null)
                lightBarrierCamera.enabled = false;
        }

        public void SetComponent (CameraManager component) {
            cameraManager = component;
        }
    }
}

/*
 * Renders a planar mirror. A second camera reflects the active camera's view across the plane
 * through mirrorAxis, whose forward is the plane normal, into a render texture. This object's
 * shared material displays that texture. CameraManager and QualityManager arrive through
 * SetComponent. The quality level picks the texture size and rebuilds the texture on every change.
 * Update rebuilds the mirrored view and an off-center projection each frame and passes flip and
 * offset values to the shader. ExecuteInEditMode makes it run in the editor as well.
 */
using System;
using System.Linq;
 
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [ExecuteInEditMode]
    public class MirrorBehaviour : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>, IApplicationComponentBehaviour<QualityManager>
    {
        private CameraManager cameraManager;
        private QualityManager qualityManager;

        public Camera mirrorCamera;
        public Transform mirrorAxis;

        private Vector3 intersection;

        /// <summary>
        /// Set in Start from the device string; decides whether a vertical flip can apply.
        /// </summary>
        private bool isDirect3D;

        public float offsetX = 0;
        public float offsetY = 0;
        
        public void Start()
        {
            isDirect3D = SystemInfo.graphicsDeviceVersion.ToLowerInvariant().Contains("direct");
        }

        public void OnDestroy()
        {
            if (qualityManager != null)
            {
                qualityManager.OnQualityChanged -= OnQualityChanged;
            }
        }

        public void SetComponent(QualityManager component)
        {
            // The old manager is unsubscribed first. A null component leaves the old reference in
            // place but unsubscribed.
            if (qualityManager != null)
            {
                qualityManager.OnQualityChanged -= OnQualityChanged;
            }
            if (component != null)
            {
                qualityManager = component;
                qualityManager.OnQualityChanged += OnQualityChanged;
                // Builds the texture right away, so mirrorCamera must already be assigned when the
                // manager is injected.
                SetupRenderTextureByQuality(qualityManager.CurrentQuality);
            }

        }

        private void OnQualityChanged(object sender, QualityManager.QualityLevel e)
        {
            SetupRenderTextureByQuality(e);
        }

        private void SetupRenderTextureByQuality(QualityManager.QualityLevel quality)
        {
            // High and Ultra use 1024 pixels; Medium and any other level use 512.
            int textureSize = 512;
            switch (quality)
            {
                case QualityManager.QualityLevel.High:
                    textureSize = 1024;
                    break;
                case QualityManager.QualityLevel.Ultra:
                    textureSize = 1024;
                    break;
                case QualityManager.QualityLevel.Medium:
                default:
                    textureSize = 512;
                    break;
            }

            if (mirrorCamera.targetTexture != null)
            {
                // The previous texture is destroyed before being replaced, so a quality change
                // leaves only one target texture.
                DestroyImmediate(mirrorCamera.targetTexture, true);
            }
            Debug.Log("Setting MirrorTexture to " + textureSize + " due to quality of " + quality);
            mirrorCamera.targetTexture = new RenderTexture(textureSize, textureSize, 16);
            // Uses sharedMaterial, so every renderer sharing this material shows the new texture.
            renderer.sharedMaterial.SetTexture("_Realtime", mirrorCamera.targetTexture);
        }

        public void Update()
        {
            if (cameraManager == null || cameraManager.CurrentCamera == null)
            {
                return;
            }
            // The mirror camera renders only while this component is enabled.
            mirrorCamera.enabled = enabled;

            var cur_camera = cameraManager.CurrentCamera.Camera;

            // if we're using direct3D then the image will render upside down.  check if there are imageeffects and if so, if they are enabled
            // and if they are flip the image
            var cur_img_effects = cur_camera.gameObject.GetComponent<Behaviours.Cameras.PostFX.ImageEffects>();
            bool direct_3d_flip_y = false;
            if (this.isDirect3D)
            {
                direct_3d_flip_y = (cur_img_effects != null && cur_img_effects.enabled);
            }

            //calculate intersection point:
            float t = Vector3.Dot((mirrorAxis.position - cur_camera.transform.position), mirrorAxis.forward) / Vector3.Dot(cur_camera.transform.forward, mirrorAxis.forward);
            intersection = cur_camera.transform.position + cur_camera.transform.forward * t;

            //reflect a position in a plane whose normal is the forward of the tranform:
            float distance = Vector3.Dot(cur_camera.transform.position, mirrorAxis.forward);
            Vector3 reflectedPoint = cur_camera.transform.position + mirrorAxis.forward * distance * -2;

            float distance_up = Vector3.Dot(cur_camera.transform.up, mirrorAxis.forward);
            Vector3 reflectedPointUp = cur_camera.transform.up + mirrorAxis.forward * distance_up * -2;

            Vector3 viewVector = intersection - reflectedPoint;
            float focalDistance = viewVector.magnitude;

            // Moves world space into the mirror's local space, negates local z to reflect across
            // its plane, returns to world space, then applies the real camera's view.
            mirrorCamera.worldToCameraMatrix = cur_camera.worldToCameraMatrix * mirrorAxis.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * mirrorAxis.worldToLocalMatrix;

            // Half the screen size in pixels; the division is done in integers first, so a width
            // of 1921 gives 960.
            float w = Screen.width / 2;
            float h = Screen.height / 2;

            float left = offsetX - w;
            float right = offsetX + w;

            float bottom = offsetY - h;
            float top = offsetY + h;

            float x = cur_camera.projectionMatrix.m00;
            float y = cur_camera.projectionMatrix.m11;
            // Works out to offsetX / w, the horizontal shift of the projection center: an offsetX
            // of 96 on a 1920 pixel screen gives 0.1. g is the same for y.
            float a = (right + left) / (right - left);
            float g = (top + bottom) / (top - bottom);
            // b and c are the usual perspective depth terms from the live camera's near and far
            // planes; d = -1 moves -z into w.
            float b = -(cur_camera.farClipPlane + cur_camera.nearClipPlane) / (cur_camera.farClipPlane - cur_camera.nearClipPlane);
            float c = -(2 * cur_camera.farClipPlane * cur_camera.nearClipPlane) / (cur_camera.farClipPlane - cur_camera.nearClipPlane);
            float d = -1;

            // Keeps the live camera's x and y focal scale and adds the off-center shift.
            Matrix4x4 m = new Matrix4x4();
            m[0, 0] = x; m[0, 1] = 0; m[0, 2] = a; m[0, 3] = 0;
            m[1, 0] = 0; m[1, 1] = y; m[1, 2] = g; m[1, 3] = 0;
            m[2, 0] = 0; m[2, 1] = 0; m[2, 2] = b; m[2, 3] = c;
            m[3, 0] = 0; m[3, 1] = 0; m[3, 2] = d; m[3, 3] = 0;

            // Negating clip-space x mirrors the image horizontally. This also restores the
            // triangle winding that the reflected view matrix reversed.
            mirrorCamera.projectionMatrix = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * m;

            // A scale and bias pair: -1 and 1 when flipping, 1 and 0 otherwise, which maps y to 1
            // - y or leaves it unchanged.
            renderer.sharedMaterial.SetFloat("_FlipYM", direct_3d_flip_y ? -1 : 1);
            renderer.sharedMaterial.SetFloat("_FlipYB", direct_3d_flip_y ? 1 : 0);


            // Pixel offsets become fractions of the screen: 96 on a 1920 pixel screen gives 0.05.
            renderer.sharedMaterial.SetFloat("_OffsetX", offsetX / Screen.width);
            renderer.sharedMaterial.SetFloat("_OffsetY", offsetY / Screen.height);
            
        }


        public void SetComponent(CameraManager component)
        {
            // Update does nothing until a manager with a current camera is set.
            cameraManager = component;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // Shows where the live camera's forward ray met the mirror plane in the last Update.
            Gizmos.DrawWireSphere(intersection, 0.1f);
        }
    }
}

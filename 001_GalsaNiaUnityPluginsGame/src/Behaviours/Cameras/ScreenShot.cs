/*
 * A one-shot component. On its first LateUpdate it renders its camera into CameraManager's shared
 * screenshot texture. If blur is on and supported, it renders again into the blur texture and
 * blurs that texture in place through quarter-size temporary buffers. It then returns the camera
 * to screen output, passes the texture to OnScreenShot, raises ScreenshotReady and destroys
 * itself. Settings and handlers must therefore be in place before that first LateUpdate.
 */
using System;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    public class ScreenShot : MonoBehaviour
    {
        // Blur iterations - larger number means more blur
        public int blurIterations = 3;
        public bool blur = false;

        // Amount of blur to be applied. This value becomes smaller in higher resolution
        public float blurSpread = 0.6f;

        /// <summary>
        /// Static, so every instance shares one blur material, created on first use.
        /// </summary>
        private static Material _material = null;

        // Called with the rendered texture before destruction of this component
        public Action<RenderTexture> OnScreenShot;

        // Called internally to signal that the screenshot is ready
        public EventUtil<EventHandler> ScreenshotReady = new EventUtil<EventHandler>();

        protected Material Material
        {
            get
            {
                if (_material == null)
                {
                    _material = new Material(Shader.Find("Hidden/BlurEffectConeTap"));
                }
                return _material;
            }
        }

        public void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
        {
            // The tap offset widens each pass: with spread 0.6, passes 0, 1 and 2 use 0.5, 1.1 and
            // 1.7.
            float off = 0.5f + iteration*blurSpread;
            Graphics.BlitMultiTap(source, dest, Material,
                                  new Vector2(-off, -off),
                                  new Vector2(-off, off),
                                  new Vector2(off, off),
                                  new Vector2(off, -off)
            );
        }

        private void DownSample4x(RenderTexture source, RenderTexture dest)
        {
            float off = 1.0f;
            Graphics.BlitMultiTap(source, dest, Material,
                                  new Vector2(-off, -off),
                                  new Vector2(-off, off),
                                  new Vector2(off, off),
                                  new Vector2(off, -off)
                );
        }

        private void LateUpdate()
        {
            Debug.Log(gameObject.name + " making a screenshot!");
            
            camera.targetTexture = CameraManager.ScreenShotTexture;
            RenderTexture.active = CameraManager.ScreenShotTexture;
            camera.Render();

            if(this.blur && SystemInfo.supportsImageEffects && Material.shader.isSupported)
            {
                camera.targetTexture = CameraManager.ScreenShotBlurTexture;
                RenderTexture.active = CameraManager.ScreenShotBlurTexture;
                camera.Render();

                var screenshotTex = CameraManager.ScreenShotBlurTexture;

                // Quarter-size buffers make the blur cheaper and wider.
                var buffer_1 = RenderTexture.GetTemporary(screenshotTex.width/4, screenshotTex.height/4, 0);
                var buffer_2 = RenderTexture.GetTemporary(screenshotTex.width/4, screenshotTex.height/4, 0);

                buffer_1.name = "tmp-screenshot_buffer_1";
                buffer_2.name = "tmp-screenshot_buffer_2";

                DownSample4x(screenshotTex, buffer_1);
                var pass = true;

                // Ping-pong between the buffers. With 3 iterations the passes go 1→2, 2→1, 1→2,
                // leaving pass false, so buffer_2 is copied back. With 0 iterations, buffer_1
                // still holds the downsample.
                for (var i = 0; i < blurIterations; i++)
                {
                    if(pass)
                    {
                        FourTapCone(buffer_1, buffer_2, i);
                    }
                    else
                    {
                        FourTapCone(buffer_2, buffer_1, i);
                    }
                    pass = !pass;
                }

                if(pass)
                {
                    Graphics.Blit(buffer_1, screenshotTex);
                }
                else
                {
                    Graphics.Blit(buffer_2, screenshotTex);
                }

                RenderTexture.ReleaseTemporary(buffer_1);
                RenderTexture.ReleaseTemporary(buffer_2);
            }

            // Without this reset, the camera would keep rendering into the screenshot texture.
            camera.targetTexture = null;
            RenderTexture.active = null;

            if(OnScreenShot != null)
            {
                OnScreenShot(blur ? CameraManager.ScreenShotBlurTexture : CameraManager.ScreenShotTexture);
            }

            // Signal the ready-ness of the screenshot
            ScreenshotReady.Invoke(this, EventArgs.Empty);

            // Destroy this component, since it's not needed anymore
            Destroy(this);
        }
    }
}

/*
 * Test harness that restarts a set of Animation clips, each played once, from Space, joystick
 * button 7 or an on-screen button. It also shows an FPS counter and a button that steps
 * Time.timeScale down, and takes screenshots on F1 to F4. Each PlaybackProvider pairs one
 * Animation component with one clip and plays independently of the others; Backspace hides or
 * shows the GUI.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test
{
    /// <summary>
    /// Provides single target animation playback. Some applications may provide animation frame by frame husks that need to be played back on first input system event. This class is a sample representation of this.
    /// </summary>
    public class AnimationPlayback : MonoBehaviour
    {
        #region private sector

        /// <summary>
        /// The FPS figure is averaged over windows just over half a second long.
        /// </summary>
        private float updateInterval = 0.5f;
        bool _show = true;
        float accum;
        float frames;
        int lastFps;
        
        #endregion
        
        /// <summary>
        /// Provides definition for a single animation playback
        /// </summary>
        [Serializable]
        public class PlaybackProvider
        {
            /// <summary>
            /// A component which includes an animation of interest
            /// </summary>
            public Animation component;
            /// <summary>
            /// A single animation clip that should be played back.
            /// </summary>
            public AnimationClip clip;

            internal void Play() 
            {
                // A provider missing either its component or its clip is silently skipped.
                if(component == null) return;
                if(clip == null) return;
                if(component.isPlaying)
                {
                    component.Stop();
                }

                // Forces a single play whatever the clip's own wrap mode; the clip must be present
                // in the component under its own name.
                component[clip.name].wrapMode = WrapMode.Once;
                component.Play(clip.name, PlayMode.StopAll);
            }
        }

        public PlaybackProvider[] providers;
        
        public void Update() 
        {
            if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton7)) 
            {
                Playback();
            }
            
            // Calculate FPS
            accum += Time.deltaTime;
            ++frames;
            
            if( accum > updateInterval )
            {
                // Frames divided by elapsed seconds, truncated; 31 frames over 0.52 s gives 59.
                lastFps = (int)(frames/accum);
                accum = 0;
                frames = 0;
            }
            
            if(Input.GetKeyDown(KeyCode.Backspace)) 
            {
                _show = !_show;
            }

            if(Input.GetKeyDown(KeyCode.F1)) 
            {
                Application.CaptureScreenshot(GetScreenshotFilename());
            }
            else if(Input.GetKeyDown(KeyCode.F2)) 
            {
                // The second argument renders the capture at that multiple of the screen
                // resolution, here twice.
                Application.CaptureScreenshot(GetScreenshotFilename(), 2);
            }
            else if(Input.GetKeyDown(KeyCode.F3)) 
            {
                Application.CaptureScreenshot(GetScreenshotFilename(), 3);
            }
            else if(Input.GetKeyDown(KeyCode.F4)) 
            {
                Application.CaptureScreenshot(GetScreenshotFilename(), 4);
            }
        }
        
        private string GetScreenshotFilename()
        {
            // Files are named by local hour, minute and second.
            return DateTime.Now.ToString("HH-mm-ss") + ".png";
        }
        
        public void OnGUI() 
        {
            if (_show)
            {
                if( UnityEngine.GUI.Button(new Rect(10,10, 300, 50), "Play Aimation!") ) 
                {
                    Playback();
                }
                
                if( UnityEngine.GUI.Button(new Rect(10,70, 300, 50), "Time Scale: " + Time.timeScale) ) 
                {
                    // Each click lowers the scale by 0.1; once it is at or below 0.1 the next
                    // click resets it to 1.
                    if(Time.timeScale <= 0.1f) 
                    {
                        Time.timeScale = 1f;
                    }
                    else 
                    {
                        Time.timeScale -= 0.1f;
                    }
                }
                
                UnityEngine.GUI.Label(new Rect(10,120, 300, 25), lastFps + " fps");
            }
        }
        
        #region privates
        
        private void Playback() 
        {
            foreach(PlaybackProvider provider in providers) 
            {
                // Null entries in the array are skipped.
                if(provider != null) 
                {
                    provider.Play();
                }
            }
        }
        
        #endregion
    }
}

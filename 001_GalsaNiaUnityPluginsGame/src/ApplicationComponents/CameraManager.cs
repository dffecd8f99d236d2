/*
 * Keeps a table of the scene's shot cameras, keyed by shot name, and switches between them. A
 * switch can be instant or can first play a camera animation. OnSceneChange clears the table and
 * OnSceneChanged rebuilds it through IdentifyShots, so shot switching only works after a scene has
 * been identified. Each SetShot swaps the active SceneCamera, raises ShotChanged, rebuilds the
 * focus guide and may respawn the avatar. While the avatar is respawning, ShotChangeBlocked is
 * true. The class also turns scene cameras off and back on for GUI overlays, and hands out
 * screenshot render textures that are shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    

    public class CameraManager : AbstractApplicationComponent
    {
        public delegate void ShotChangedEventHandler(SceneCamera newShot);
        public delegate void TargetChangedEventHandler(String target, float zoom, float pan, float duration);

        private const int SCREENSHOT_WIDTH = 544;
        private const int SCREENSHOT_HEIGHT = 306;
        /// <summary>
        /// Raised from SetShot after the new camera has been activated and before the avatar
        /// spawns.
        /// </summary>
        public EventUtil<ShotChangedEventHandler> ShotChanged = new EventUtil<ShotChangedEventHandler>();
        /// <summary>
        /// Raised by Focus and Unfocus. Unfocus sends an empty target.
        /// </summary>
        public EventUtil<TargetChangedEventHandler> TargetChanged = new EventUtil<TargetChangedEventHandler>();
        
        /// <summary>
        /// Filled only by IdentifyShots and emptied on scene change. When a shot name is declared
        /// more than once, the first SceneCamera found is kept.
        /// </summary>
        private Dictionary<string, SceneCamera> shots;

        /// <summary>
        /// True from the start of an avatar SpawnAt in SpawnCharacter until its completion callback
        /// runs.
        /// </summary>
        private bool _shotChangeBlocked;
        /// <summary>
        /// Cleared and rebuilt on every SetShot. GetDefaultCameraTarget feeds the avatar focus
        /// position through it.
        /// </summary>
        private FocusTargetMap _shotGuide = new FocusTargetMap();

        //screenshots of the active or a gui camera are required.
        private static RenderTexture _screenShotTexture;
        /// <summary>
        /// Static like the default texture: both are created lazily by their properties and shared
        /// across CameraManager instances.
        /// </summary>
        private static RenderTexture _screenShotBlurTexture;
        /// <summary>
        /// Cameras disabled by DeactivateActiveCameras, kept so ActivateDeactivatedCameras can turn
        /// exactly these back on. While it is non-empty, further deactivation calls do nothing.
        /// </summary>
        private List<Camera> _deactivatedCameras = new List<Camera>();

        public CameraManager(AbstractGameApplication application) : base(application)
        {
            shots = new Dictionary<string, SceneCamera>();
        }

        public String[] Shots
        {
            get { return shots.Keys.ToArray(); }
        }

        public SceneCamera CurrentCamera { get; private set; }

        public SceneCharacter CurrentAvatar
        {
            get
            {
                // While the application is loading this is null, so SetShot runs during loading
                // skip the avatar spawn and GetDefaultCameraTarget returns Vector3.zero.
                return Application.ApplicationState == ApplicationState.Loading ?
                                                      null : Application.SceneManager.GetAvatarCharacter();
            }
        }

        public bool ShotChangeBlocked
        {
            get
            {
                return _shotChangeBlocked;
            }
        }


        public override void Init()
        {
            base.Init();
        }

        public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution)
        {
            // Reads the live Screen size rather than the passed resolutions. Only textures that
            // already exist are recreated.
            UpdateScreenShotTextures(Screen.width, Screen.height);

            // Re-enters the same shot without a tween so that Activate picks up the new aspect
            // ratio.
            if (CurrentCamera != null) RefreshCurrentShot();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Moves the InteractableChanged subscription from the old control to the new one, so
            // at most one control feeds OnInteractableChanged.
            if(oldContext != null) oldControl.InteractableChanged -= OnInteractableChanged;
            if(newContext != null) newControl.InteractableChanged += OnInteractableChanged;
        }

        private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
        {
            // Unfocuses only on the change from "dialog system was blocked" to "nothing is
            // blocked", for example when a dialog closes and full interaction returns.
            var prevDialog = (args.PrevFlags & BlockOperations.DialogSystem) == BlockOperations.DialogSystem;
            if (prevDialog && args.MayInteract(BlockOperations.None))
            {
                Unfocus();
            }
        }

        private void RefreshCurrentShot()
        {
            // Passes updateLogic true, so the game context is told the same shot again.
            SwitchShot( 
                CurrentCamera.ShotName, 
                false, 
                null, updateLogic: true);
        }

        private void UpdateScreenShotTextures(int width, int height)
        {
            if (_screenShotTexture != null)
            {
                CreateScreenShotTexture(width, height);
            }
            if (_screenShotBlurTexture != null)
            {
                CreateScreenShotBlurTexture(width, height);
            }
            Debug.Log("CREATED RENDER TEXTURE FOR SCREENSHOT!");
        }

        private static void CreateScreenShotTexture(int width, int height)
        {
            Debug.Log("CreateScreenShotTexture");
            _screenShotTexture = new RenderTexture(width, height, 24);
            _screenShotTexture.name = "screenshot_default";
            _screenShotTexture.wrapMode = TextureWrapMode.Clamp;
            _screenShotTexture.useMipMap = false;
        }

        private static void CreateScreenShotBlurTexture(int width, int height)
        {
            Debug.Log("CreateScreenShotBlurTexture");
            _screenShotBlurTexture = new RenderTexture(width, height, 24);
            _screenShotBlurTexture.name = "screenshot_blur";
            _screenShotBlurTexture.wrapMode = TextureWrapMode.Clamp;
            _screenShotBlurTexture.useMipMap = false;
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            // Turns the GUI audio listener back on while there is no shot camera. SetShot turns it
            // off again.
            Application.GuiSystem.SetAudioListenerEnable(true);
            // Tears down all shot state. Until OnSceneChanged runs, SwitchShot fails for every
            // name. Deactivated cameras are forgotten here, not re-enabled.
            if (CurrentCamera != null) CurrentCamera.Deactivate();
            CurrentCamera = null;
            shots.Clear();
            _shotGuide.Clear();
            _deactivatedCameras.Clear();
        }

        public override void OnSceneChanged (SceneChangeRequest request)
		{
            // Shots are identified before switching, because SwitchShot resolves names only
            // against the freshly built table.
            this.SetComponentBehaviours(this);
            IdentifyShots();
            if (CurrentCamera == null || CurrentCamera.ShotName != request.TargetShot)
            {
                // Passes updateLogic false, so the context's current shot is left unchanged when a
                // scene loads.
                SwitchShot(request.TargetShot, updateLogic: false);
            }
		}


        internal void DeactivateActiveCameras()
        {
            // Keeps the GUI camera running and switches it to a solid-color clear, because the
            // cameras that drew behind it are now off.
            DeactivateActiveCameras(new string[] {"GuiCamera"});
            Application.GuiSystem.GuiCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        internal void DeactivateActiveCameras(params string[] ignoreTags)
        {
            // Makes the call idempotent: a second call does nothing until
            // ActivateDeactivatedCameras empties the list. That keeps the first set of disabled
            // cameras restorable.
            if (_deactivatedCameras.Count > 0) return;
            foreach (var o in GameObject.FindObjectsOfType(typeof(Camera)))
            {                
                var co = (Camera)o;
                // Only cameras that are enabled and whose tag is not in ignoreTags are disabled
                // and recorded, together with their AudioListener.
                if (co.enabled && !ignoreTags.Contains(co.tag))
                {
                    co.enabled = false;
                    var audioListener = co.GetComponent<AudioListener>();
                    if (audioListener != null) audioListener.enabled = false;
                    _deactivatedCameras.Add(co);
                }
            }
        }

        internal void ActivateDeactivatedCameras()
        {
            foreach (var cam in _deactivatedCameras)
            {
                cam.enabled = true;
                var audioListener = cam.GetComponent<AudioListener>();
                if (audioListener != null) audioListener.enabled = true;
            }
            _deactivatedCameras.Clear();
            // Puts the GUI camera back to a depth-only clear, so it draws over the re-enabled
            // scene cameras.
            if (Application.GuiSystem.GuiCamera.clearFlags != CameraClearFlags.Depth)
            {
                Application.GuiSystem.GuiCamera.clearFlags = CameraClearFlags.Depth;
            }
        }

        internal void IdentifyShots()
		{
            shots.Clear();
            foreach (var o in GameObject.FindObjectsOfType(typeof(Camera)))
            {
                var co = (Camera)o;
                // Every camera except the GUI and background cameras is disabled first. Only the
                // shot that SetShot activates will render.
                if (co.tag != "GuiCamera" && co.tag != "BgCamera")
                {
                    co.enabled = false;
                }
            }
            foreach (var si in Object.FindObjectsOfType<ShotIdentifier>())
            {
                if (si != null)
                {
                    if (!shots.ContainsKey(si.shotName))
                    {
                        // Each ShotIdentifier found becomes one SceneCamera. An identifier whose
                        // shotName is already present is skipped with a warning, not replaced.
                        var sc = new SceneCamera(si);
                        
                        //exclude the GUI player layer from the cullingmask if its not the GUI camera itself
                        if (sc.GameObject.tag != "GuiCamera" && sc.Camera != null)
                        {
                            // NameToLayer gives the layer index and 1 << index its mask bit. For
                            // layer 5 that is 32, and that bit is cleared so shot cameras do not
                            // draw GUI objects.
                            sc.CullingMask &= ~(1 << LayerMask.NameToLayer("Gui"));
                        }
                        
                        // Every shot starts deactivated. SetShot later activates exactly one of
                        // them.
                        sc.Deactivate();
                        shots.Add(si.shotName, sc);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("The Shot '{0}' is declared more than once!", si.shotName));
                    }
                }
            }
        }



        public void SwitchShot(String shot, bool tween = false, ApplicationActionCompleteCallback onComplete = null, bool updateLogic = true)
        {
            // An unknown shot logs an error and reports Failed. A known shot reports Success,
            // right away when there is no tween and through Tween when there is one.
            if (shots.ContainsKey(shot))
            {
                if (tween)
                {
                    Tween(shot, onComplete, updateLogic);
                }
                else
                {
                    SetShot(shot, updateLogic);
                    if (onComplete != null) onComplete(ApplicationActionResult.Success);
                }
            }
            else
            {
                Debug.LogError(string.Format("SetShot: The Shot '{0}' could not be resolved!", shot));
                if(onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
        }

        public void ShotChangeTriggered(String shot, GameObject trigger)
        {
            if(shots.ContainsKey(shot))
            {
                // Prefers the spawn point linked to the trigger object. If none is found,
                // SpawnCharacter falls back to a lookup by from-shot and to-shot.
                var spawnPoint = Application.SceneManager.FindBehaviour<TriggerSpawnPoint>(sp => sp.Trigger == trigger); 
                // Always updates the context. Unknown shot names are ignored without a log or
                // callback.
                SetShot(shot, true, spawnPoint);
            }
        }


        public void PlayShotAnimation(String shot, ApplicationActionCompleteCallback onComplete = null, bool updateLogic = true)
        {
            if (shots.ContainsKey(shot))
            {
                // The shot is switched instantly, and its default animation then runs
                // asynchronously. onComplete is handed to that animation rather than called here.
                SetShot(shot, updateLogic);
                Application.RunAsync(CurrentCamera.PlayDefaultAnimation(onComplete)); //use shots default animation
            }
            else
            {
                Debug.LogWarning(string.Format("The Shot '{0}' could not be resolved", shot));
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }        
        }

        private void Tween(String targetShot, ApplicationActionCompleteCallback onComplete, bool updateLogic)
        {
            // Expects a current camera. The animation is looked up on the outgoing shot's
            // identifier, keyed by the target shot.
            var animation = CurrentCamera.Identifier.GetAnimationForTargetShot(targetShot);
            if (animation != null)
            {
                // The switch happens only after the animation finishes. Success is reported
                // whatever result the animation returns.
                Application.RunAsync(CurrentCamera.PlayAnimation(animation.name, resetCamPositon: true, onComplete: result =>
                {
                    SetShot(targetShot, updateLogic);
                    if (onComplete != null) onComplete(ApplicationActionResult.Success);
                }));
            }
            else //there is no animation for this connection
            {
                SetShot(targetShot, updateLogic);
                if (onComplete != null) onComplete(ApplicationActionResult.Success);
            }
        }

        private void SetShot(String targetShot, bool updateLogic, ISpawnPoint spawnPoint = null)
        {
            // Stays empty when there is no previous camera, so a ShotSpawnPoint matches the first
            // shot of a scene only if its FromShot is empty.
            var fromShot = "";
            if (CurrentCamera != null)
            {
                fromShot = CurrentCamera.ShotName;
                CurrentCamera.Deactivate();                
            }

            _shotGuide.Clear();
            
            
            // The GUI audio listener is disabled before the new shot camera is activated.
            Application.GuiSystem.SetAudioListenerEnable(false);

            CurrentCamera = shots[targetShot];
            // The shot is activated with the current aspect ratio. This is why
            // OnScreenResolutionChanged re-enters the shot.
            CurrentCamera.Activate(Application.Config.GetCurrentAspectRatio());
            RaiseShotChanged(CurrentCamera);

            // Rebuilt after ShotChanged has been raised, using the application's FilterManager, so
            // guide data follows the new shot.
            _shotGuide.Rebuild(Application.FilterManager);

            //find applicable spawnpoint to spawn avatar character
            SpawnCharacter(fromShot, targetShot, spawnPoint);

            if (Context != null)
            {
                // With updateLogic false, only the visible camera changes and the game context
                // keeps its previous shot.
                if(updateLogic) Context.SetCurrentShot(targetShot);
            }
        }

        /// <summary>
        /// dont handle this from within the camera, because we need to change the position of the character itself too
        /// </summary>
        private void SpawnCharacter(String fromShot, String toShot, ISpawnPoint spawnPoint)
        {
            // No spawn happens without a game context or while GUI interaction is blocked.
            if (Context == null) return;
            if (!Control.MayInteract(BlockOperations.Gui)) return;

            if(spawnPoint == null)
            {
                spawnPoint = Application.SceneManager.FindBehaviour<ShotSpawnPoint>(sp => sp.FromShot == fromShot && sp.ToShot == toShot);
            }

            if (CurrentAvatar != null && spawnPoint != null)
            {
                // Blocks shot changes until the SpawnAt callback clears the flag. The callback's
                // result value is ignored.
                _shotChangeBlocked = true;
                CurrentAvatar.SpawnAt(spawnPoint, (result) => {
                    _shotChangeBlocked = false;
                });
            }         
        }


        private void RaiseShotChanged(SceneCamera newShot)
        {
            ShotChanged.Invoke(newShot);
        }


#region CAMERA ANIMATIONS

        public void PlayAnimation(String name, ApplicationActionCompleteCallback onComplete = null)
        {
           
			if (CurrentCamera != null)
			{
				Application.RunAsync(CurrentCamera.PlayAnimation(name, false, onComplete));
			}
			else
			{
				// Unlike the shot methods, this throws instead of reporting Failed through
				// onComplete.
				throw new Exception("no active Camera");
			}
        }

        #endregion

        #region CAMERA APPEARANCE

        public void Focus(String target, float zoom, float pan, float duration)
        {
            if (TargetChanged != null) TargetChanged.Invoke(target, zoom, pan, duration);
        }

        public void Unfocus()
        {
            // The reset request: empty target, zoom 0, pan 0, duration 1.
            if (TargetChanged != null) TargetChanged.Invoke("", 0, 0, 1);
        }


        public static RenderTexture ScreenShotTexture
        {
            get
            {
                // Created lazily at the current screen size. It is recreated later only by
                // OnScreenResolutionChanged.
                if (_screenShotTexture == null)
                {
                    CreateScreenShotTexture(Screen.width, Screen.height);
                }
                return _screenShotTexture;
            }
        }

        public static RenderTexture ScreenShotBlurTexture
        {
            get
            {
                if (_screenShotBlurTexture == null)
                {
                    CreateScreenShotBlurTexture(Screen.width, Screen.height);
                }
                return _screenShotBlurTexture;
            }
        }

        private GameObject GetScreenShotCamera()
        {
            // Falls back to the GUI camera when no shot is active or the shot camera is disabled,
            // for example after DeactivateActiveCameras.
            if (CurrentCamera == null || !CurrentCamera.Camera.enabled)
            {
                return Application.GuiSystem.GuiCamera.gameObject;
            }
            else
            {
                return CurrentCamera.Camera.gameObject;
            }
        }

        public ScreenShot ScreenShot(Action<RenderTexture> callback, bool blur = false, int iterations = 3, float blurSpread = 0.6f)
        {
            var cam = GetScreenShotCamera();     
            Debug.Log("Screenshot requested on cam + " + cam.name +"!");
            // One ScreenShot component is reused per camera. Each request overwrites its blur
            // settings and callback, so only the latest callback is kept.
            var ss = cam.GetComponent<ScreenShot>();
            if (ss == null)
            {
                ss = cam.AddComponent<ScreenShot>();
            }
            ss.blur = blur;
            ss.blurIterations = iterations;
            ss.blurSpread = blurSpread;
            ss.OnScreenShot = callback;
            ss.enabled = true;
            return ss;
        }

        internal void ReleaseScreenShotTextures()
        {
            // Going through the properties creates any missing texture before releasing it.
            // Release frees the GPU memory while the RenderTexture object stays referenced.
            if (ScreenShotTexture != null) ScreenShotTexture.Release();
            if (ScreenShotBlurTexture != null) ScreenShotBlurTexture.Release();
        }

        #endregion

        internal void KillCam()
        {
            // Drops the reference without calling Deactivate, so the next SetShot will not
            // deactivate this camera.
            CurrentCamera = null;
        }


        internal Vector3 GetDefaultCameraTarget()
        {
            if(CurrentAvatar == null)
            {
                return Vector3.zero;
            }

            // The avatar's focus position is passed through the shot guide, which was rebuilt for
            // the current shot.
            return _shotGuide.Update(CurrentAvatar.GetFocusPosition());
        }
    }
}

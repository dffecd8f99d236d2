/*
 * Runs the game's GUI layer as an application component. It builds an orthographic GUI camera, a
 * root Screen, a safe-frame margin and a scene-change curtain. Each frame it advances time,
 * refreshes screen settings, updates picking, then updates and renders the screen. Picking keeps
 * two lists: _picksNew is refilled from the cursor or set to one drawable by controller
 * navigation, and _picksOld holds the last accepted result, whose first entry is the hover target
 * used by clicks, tooltips and item lookups. A stack of picking roots limits which drawables can
 * be chosen, and the scene-change hooks drop and raise the curtain and can hold a change until its
 * fades finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.PickingHelper;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using Screen = GalsaNia.UnityPlugins.Game.GUI.Screen;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
    [RequireApplicationComponent(typeof(Config))]
    [RequireApplicationComponent(typeof(ResourceManager))]
    public class GuiSystem : AbstractApplicationComponent, IGuiSystem {
        /// <summary>
        /// Selects how OnMainVectorChanged turns a stick vector into the next pick: separate
        /// per-axis thresholds, or a single BestFit query.
        /// </summary>
        public enum ControllerPickingMode {
            Orthogonal,
            BestFit
        }

        /// <summary>
        /// Z-depth bands for GUI elements. Pick sorts ascending by ZDepth and treats index 0 as the
        /// top pick, so lower values sit in front: Error (50) comes before Menu (500), which comes
        /// before Background (1000). Menu and POINT_OF_COLLAPSE share 500.
        /// </summary>
        public enum Layer {
            Unknown = 5000,
            Background = 1000,
            Ingame = 700,
            Guide = 690,
            Windows = 650,
            GameTopNotify = 600,
            Profile = 550,
            POINT_OF_COLLAPSE = 500,
            Menu = 500,
            Curtain = 300,
            Loading = 200,
            Busy = 180,
            Text = 150,
            Info = 100,
            Error = 50,
        }

        protected Camera _guiCam;
        protected Curtain _curtain;
        protected Margin _safeFrame;
        protected Screen _guiScreen;
        protected GlobalGuiSettings _settings;
        protected GameObject _guiSystemGO;
        /// <summary>
        /// Realtime stamp of the previous update. Because it starts at 0, the first delta equals
        /// the whole time since startup.
        /// </summary>
        private float _oldTime = 0f;
        protected float _deltaTime = 0f;
        public Camera GuiCamera {
            get {
                return _guiCam;
            }
        }

        public ControllerPickingMode ControllerPicking = ControllerPickingMode.Orthogonal;
        private DirectionalPicking _controllerPickingHelper = new DirectionalPicking();

        public Curtain Curtain {
            get {
                return _curtain;
            }
        }

        public Margin SafeFrame {
            get {
                return _safeFrame;
            }
        }

        public Screen Screen {
            get {
                return _guiScreen;
            }
        }

        public GlobalGuiSettings Settings {
            get {
                return _settings;
            }
        }

        /// <summary>
        /// _picksOld is the accepted pick list, ordered front to back. _picksNew is scratch space
        /// refilled on each pick pass and copied into _picksOld only when it differs.
        /// </summary>
        private List<Drawable> _picksOld = new List<Drawable>();
        private List<Drawable> _picksNew = new List<Drawable>();
        protected Transform _Parent {
            get {
                return _guiSystemGO.transform;
            }
        }
        public float DeltaTime {
            get {
                return _deltaTime;
            }
        }
        public AbstractGuiElement CurrentPickingRoot {
            get {
                return _pickingRoot;
            }
        }
        /// <summary>
        /// Nested picking roots. _pickingRoot mirrors the stack top, or is null when the stack is
        /// empty, which lets every drawable be picked.
        /// </summary>
        private Stack<AbstractGuiElement> _pickingRootStack = new Stack<AbstractGuiElement>();
        private AbstractGuiElement _pickingRoot;

        public GuiSystem(AbstractGameApplication application)
            : base(application) {
        }

        /// <summary>
        /// The enum value is the depth itself, so Layer.Curtain gives 300.
        /// </summary>
        public static int LayerToZDepth(Layer layer) {
            return (int) layer;
        }

        protected static string BASE_PATH = "GUI/";
        /// <summary>
        /// Paths are relative to BASE_PATH, so "Settings" loads "GUI/Settings".
        /// </summary>
        public T LoadGlobalSettings<T>(string path) where T : ScriptableObject {
            return Application.ResourceManager.GetResource<T>(BASE_PATH + path);
        }

        public GuiFont GetFont(string name) {
            return Application.ResourceManager.GetFont(name, this.Settings);
        }

        public string Localize(string key) {
            return Application.ResourceManager.GetLocalizedString(key);
        }

        /// <summary>
        /// The order matters. The camera reads _settings, the Screen is built on the camera, and
        /// the safe frame and curtain are bound to the Screen. UpdateSettings runs before
        /// InitCurtain so the curtain is sized from the final screen dimensions.
        /// </summary>
        public override void Init() {
            InitGameObject();
            InitSettings();
            InitCamera();
            InitScreen();
            InitSafeFrame();
            UpdateSettings();
            InitCurtain();
            UpdateControllerInput();
            base.Init();
        }

        /// <summary>
        /// Under controller input, navigation comes from main-vector events instead of the cursor,
        /// so the handler is attached; otherwise it is detached. This runs again whenever the input
        /// config changes.
        /// </summary>
        protected virtual void UpdateControllerInput() {
            if (Application.InputManager.IsController()) {
                Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;
            }
            else {
                Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;
            }
        }

        protected virtual void InitSafeFrame() {
            _safeFrame = Application.GuiElementFactory.CreatePropertyBound<Margin>("SafeFrame", _guiScreen);
        }

        protected virtual void InitCurtain() {
            // The overlay starts hidden at the Curtain depth (300), in front of Menu and behind
            // Loading.
            GuiSprite sp = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("CurtainOverlay", _guiScreen);
            sp.Visible = false;
            sp.ZDepth = LayerToZDepth(Layer.Curtain);
            _curtain = new Curtain(_guiScreen.Width, _guiScreen.Height, sp);
        }

        protected virtual void InitGameObject() {
            _guiSystemGO = new GameObject("GuiSystem");
            _guiSystemGO.transform.parent = Application.GeneratedGameObject.transform;
        }

        protected virtual void InitSettings() {
            _settings = LoadGlobalSettings<GlobalGuiSettings>("Settings");
        }

        protected virtual void InitScreen() {
            _guiScreen = new Screen(this, _guiCam);
        }

        protected virtual void InitCamera() {
            // An orthographicSize of 0.5 makes the view exactly one world unit tall. Clearing only
            // depth lets the GUI draw over whatever cameras rendered before it.
            _guiCam = new GameObject(_settings.GuiCameraSettings.Name, typeof(Camera)).camera;
            _guiCam.cullingMask = (int) _settings.GuiCameraSettings.CullingMask;
            _guiCam.tag = _settings.GuiCameraSettings.Tag;
            _guiCam.depth = _settings.GuiCameraSettings.Depth;
            _guiCam.clearFlags = CameraClearFlags.Depth;
            _guiCam.orthographic = true;
            _guiCam.orthographicSize = 0.5f;
            // The listener is added disabled; SetAudioListenerEnable switches it on or off later.
            _guiCam.gameObject.AddComponent<AudioListener>().enabled = false;
            _guiCam.transform.parent = _Parent;
            // Display 0. SecondaryGuiSystem moves its camera to display 1, and WiiUScreenHandler
            // swaps the two.
            _guiCam.targetScreenIndex = 0;
        }

        internal void SetAudioListenerEnable(bool enabled) {
            _guiCam.GetComponent<AudioListener>().enabled = enabled;
        }

        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
            // Only curtain changes with an exit fade hold the scene change. If the curtain is
            // already fading down, its remaining time is set to the requested fade instead of
            // starting a second fade and blocking action. Otherwise the change is blocked until
            // the Down callback releases it.
            if(request.UseCurtain && request.ExitFadeTime > 0f) {
                if(_curtain.IsFading && _curtain.TargetState == Curtain.State.Down) {
                    _curtain.SetRemainingDownTime(request.ExitFadeTime);
                }
                else {
                    actions.SetBlockingActionStart(this);
                    _curtain.Down(request.ExitFadeTime, result => actions.SetBlockingActionDone(this));
                }
            }
        }

        public override void OnSceneChange(SceneChangeRequest request) {
            if(request.UseCurtain) {
                // Runs for every curtain change, including those whose exit fade was zero and so
                // skipped the fade in OnSceneChangeRequested.
                _curtain.Down();
            }
        }

        public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
            // While the curtain is still fading, nothing is raised here and the curtain is left as
            // it is.
            if (Curtain.IsFading) {
                return;
            }
            if (request.UseCurtain) {
                // Resetting the clock makes the next delta start from now, so the first curtain
                // update after loading does not receive the load time as its delta.
                ResetDeltaTime();
                if(request.EnterFadeTime > 0f) {
                    actions.SetBlockingActionStart(this);
                    _curtain.Up(request.EnterFadeTime, result => actions.SetBlockingActionDone(this));
                }
                else {
                    _curtain.Up();
                }
            }
            else {
                // Without a curtain request the curtain is still raised, so one left down by an
                // earlier change does not persist.
                _curtain.Up();
            }
        }

        /// <summary>
        /// Applies only the fields that differ between the two configs.
        /// </summary>
        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
            base.OnConfigChanged(oldConfig, newConfig);
            if (oldConfig.Fullscreen != newConfig.Fullscreen) {
                Application.SetFullscreen(newConfig.Fullscreen);
            }
            if (!oldConfig.Resolution.Equals(newConfig.Resolution)) {
                Application.SetResolution(newConfig.Resolution);
            }
            if(!oldConfig.Input.Equals(newConfig.Input)) {
                UpdateControllerInput();
            }
        }

        public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution) {
            // The screen rect and dimensions are recomputed first because the curtain resize reads
            // the new Width and Height.
            UpdateSettings();
            UpdateCurtain();
        }

        protected virtual void UpdateCurtain() {
            _curtain.Resize(_guiScreen.Width, _guiScreen.Height);
        }

        public Vector2 WorldToScreenPosition(Vector3 worldPosition) {
            // Returns Vector2.zero when there is no current scene camera, and callers cannot tell
            // this apart from a real position at the origin.
            if (Application.CameraManager.CurrentCamera == null ||
                Application.CameraManager.CurrentCamera.Camera == null) {
                return Vector2.zero;
            }
            // WorldToScreenPoint yields pixel coordinates plus depth. Assigning the result to
            // Vector2 drops the depth, and TargetToScreen maps the pixels into GUI screen space.
            Vector2 screenPosition = Application.CameraManager.CurrentCamera.Camera.WorldToScreenPoint(worldPosition);
            return _guiScreen.TargetToScreen(screenPosition);
        }

        /// <summary>
        /// Settings are reapplied every frame before picking, so hit tests and rendering use the
        /// current target rect.
        /// </summary>
        public override void OnUpdate() {
            UpdateDeltaTime();
            UpdateSettings();
            UpdatePicking();
            _curtain.Update(_deltaTime);
            _guiScreen.Update(_deltaTime);
            _guiScreen.Render();
        }

        protected virtual void UpdateDeltaTime() {
            // realtimeSinceStartup ignores Time.timeScale, so GUI timing keeps running while the
            // game is paused or slowed. For example, 10.000 followed by 10.016 gives a delta of
            // 0.016.
            _deltaTime = Time.realtimeSinceStartup - _oldTime;
            _oldTime = Time.realtimeSinceStartup;
        }

        private void ResetDeltaTime() {
            _deltaTime = 0f;
            _oldTime = Time.realtimeSinceStartup;
        }

        protected virtual void UpdateSettings() {
            if (_settings != null) {
                // A render target rect with positive width and height is used as is; otherwise the
                // screen falls back to its default rect.
                if (_settings.RenderTargetRect.width > 0f && _settings.RenderTargetRect.height > 0f) {
                    _guiScreen.SetTargetRect(_settings.RenderTargetRect);
                }
                else {
                    _guiScreen.SetDefaulTargetRect();
                }
                // With a reference width above 0, both dimensions are fixed; otherwise only the
                // height is passed.
                if (_settings.ReferenceWidth > 0) {
                    _guiScreen.SetScreenDimensions(_settings.ReferenceWidth, _settings.ReferenceHeight);
                }
                else {
                    _guiScreen.SetScreenDimensions(_settings.ReferenceHeight);
                }
            }
        }

        /// <summary>
        /// Depth-first search over the element tree; the first element that reports blocking ends
        /// the search with true.
        /// </summary>
        private bool IsBlocking(IEnumerable<AbstractGuiElement> children) {
            foreach (AbstractGuiElement ge in children) {
                if (ge.IsBlocking() || IsBlocking(ge.Children)) {
                    return true;
                }
            }
            return false;
        }

        public bool IsBlocking() {
            return IsBlocking(_guiScreen.Children);
        }

        public void PushPickingRoot(AbstractGuiElement root) {
            _pickingRootStack.Push(root);
            _pickingRoot = root;
        }

        public void PopPickingRoot(AbstractGuiElement root) {
            // Pops only when the given root is on top, so popping out of order leaves the stack as
            // it is. For example, after Push(A), Push(B), Pop(A), the root stays B.
            if(_pickingRootStack.Count > 0 && _pickingRootStack.Peek() == root) {
                _pickingRootStack.Pop();
            }
            if(_pickingRootStack.Count > 0) {
                _pickingRoot = _pickingRootStack.Peek();
            }
            else {
                _pickingRoot = null;
            }
        }

        protected virtual void UpdatePicking() {
            // Controller picking is driven by OnMainVectorChanged, so cursor picking is skipped
            // and the last controller pick stays in place.
            if (Application.InputManager.IsController()) {
                return;
            }
            Pick(_picksNew);
            UpdatePickedDrawables();
        }

        protected virtual void OnMainVectorChanged(Vector2 mainVector) {
            // Navigation starts from the current top pick; with no current pick, a stick move
            // selects nothing.
            if (_picksOld.Count > 0) {
                Drawable currentPick = _picksOld[0];
                if (currentPick != null) {
                    Drawable newPick = null;
                    _controllerPickingHelper.Clear();
                    // Candidates are gathered under the picking root, or under the whole screen
                    // when no root is set.
                    _controllerPickingHelper.CollectPickables(_pickingRoot ?? _guiScreen, currentPick, 0f);
                    if (ControllerPicking == ControllerPickingMode.Orthogonal) {
                        // The x threshold (0.8) is stricter than the y threshold (0.2), and y is
                        // checked second. A diagonal such as (0.9, 0.3) therefore ends with Up,
                        // not Right.
                        if (Mathf.Abs(mainVector.x) > 0.8f) {
                            if (mainVector.x > 0f) {
                                newPick = _controllerPickingHelper.Right();
                            }
                            else {
                                newPick = _controllerPickingHelper.Left();
                            }
                        }
                        if (Mathf.Abs(mainVector.y) > 0.2f) {
                            if (mainVector.y > 0f) {
                                newPick = _controllerPickingHelper.Up();
                            }
                            else {
                                newPick = _controllerPickingHelper.Down();
                            }
                        }
                    }
                    else {
                        // BestFit only reacts when the vector is longer than 0.5.
                        if(mainVector.magnitude > 0.5f) {
                            newPick = _controllerPickingHelper.BestFit(mainVector);
                        }
                    }
                    // PickDrawable still rejects candidates that are hidden, unpickable or outside
                    // the picking root.
                    if (newPick != null) {
                        PickDrawable(newPick);
                    }
                    _controllerPickingHelper.Clear();
                }
            }
        }

        protected virtual void UpdatePickedDrawables() {
            // Unpickable hits are removed before the comparison, so they never become the hover
            // target.
            _picksNew.RemoveAll(drawable => !drawable.Pickable);
            // Enter and leave events fire only when the list changes, and only for the first entry
            // of each list. A drawable without a parent gets no event.
            if (!_picksOld.SequenceEqual(_picksNew)) {
                if (_picksOld.Count > 0) {
                    Drawable pickOld = _picksOld[0];
                    if (pickOld.Parent != null) {
                        pickOld.MouseLeave();
                    }
                }
                if (_picksNew.Count > 0) {
                    // Only pickable drawables remain, so index 0 is the top pickable one.
                    Drawable pickNew = _picksNew[0];
                    if (pickNew.Parent != null) {
                        pickNew.MouseEnter();
                    }
                }
                _picksOld.Clear();
                // The entries are copied rather than the list being shared, because _picksNew is
                // cleared on the next pick pass.
                _picksOld.AddRange(_picksNew);
                // Mouse-over text is refreshed only when Context is set.
                if (Context != null) {
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
                }
            }
        }

        private bool Pick<T>(List<T> results) where T: Drawable {
            results.Clear();
            // Without a cursor position the list stays empty, which clears the hover target.
            if (Application.Cursor.Position != null) {
                if (Application.Cursor.Position != null) {
                    results.AddRange(_guiScreen.Pick<T>(Application.Cursor.Position.Value));
                }
            }
            // Ascending ZDepth puts the frontmost drawable at index 0.
            results.Sort((a, b) => a.ZDepth - b.ZDepth);
            return results.Count > 0;
        }

        /// <summary>
        /// Controller navigation replaces the pick list with a single drawable, then runs the usual
        /// enter and leave update.
        /// </summary>
        internal void PickDrawable(Drawable pick) {
            if (pick != null && pick.Visible && pick.Pickable && IsPickable(pick)) {
                _picksNew.Clear();
                _picksNew.Add(pick);
                UpdatePickedDrawables();
            }
        }

        public bool IsPickable(Drawable pick) {
            // With no root set, every drawable qualifies.
            if(_pickingRoot == null) {
                return true; 
            }
            // The walk starts at the drawable's parent, so a drawable counts as inside the root
            // only through its ancestors.
            AbstractGuiElement e = pick.Parent;
            while (e != null) {
                if (e == _pickingRoot) {
                    return true;
                }
                e = e.Parent;
            }
            return false;
        }

        internal void ClearPicking() {
            // Emptying the new list makes the update send MouseLeave to the current top pick.
            _picksNew.Clear();
            UpdatePickedDrawables();
        }

        internal bool Clicked() {
            // Any blocking element consumes the click: true is returned without clicking a
            // drawable.
            if (IsBlocking()) {
                return true;
            }
            // Picking is refreshed first so the click lands on what is under the cursor now. Under
            // controller input the refresh is skipped and the navigation pick is clicked.
            UpdatePicking();
            if (_picksOld.Count > 0) {
                Drawable pick = _picksOld[0];
                if (pick != null) {
                    // The drawable's own result is returned after the mouse-over text is
                    // refreshed.
                    bool clickhandled = pick.Click();
                    Application.InGameViewManager.MouseOverTextView.UpdateMouseOverText();
                    return clickhandled;
                }
            }
            return false;
        }

        internal bool HasPicks() {
            return _picksOld.Count > 0 && _picksOld[0] != null;
        }

        internal ImageAtlas GetImageAtlas(string id) {
            return Application.ResourceManager.GetImageAtlas(id);
        }

        internal Texture GetTexture(String id) {
            return Application.ResourceManager.GetGuiTexture(id);
        }

        internal Texture GetInventoryIcon(ItemAsset itemAsset) {
            return Application.ResourceManager.GetInventoryIcon(itemAsset);
        }

        internal ItemAsset GetMouseOverItem() {
            if (_picksOld.Count > 0) {
                Drawable pick = _picksOld[0];
                // Only the top pick is checked; a null entry fails the type test and gives null.
                if (pick is IGuiItemAsset) {
                    return (pick as IGuiItemAsset).ItemAsset;
                }
            }
            return null;
        }

        internal Texture GetInputIcon(InputAction inputAction) {
            return Application.ResourceManager.GetInputIcon(inputAction);
        }

        internal bool IsControllerInput() {
            return Application.InputManager.IsController();
        }

        internal object UpdatePickingAndGetObject() {
            object o = null;
            UpdatePicking();
            o = GetMouseOverItem();
            // Falls back to the drawable itself when the top pick carries no item asset.
            if (o == null && _picksOld.Count > 0) {
                o = _picksOld[0];
            }
            return o;
        }

        internal bool PickedInteractable() {
            return _picksOld.Count > 0 && _picksOld[0] is IInteractable;
        }

        public string GetToolTip() {
            // Returns an empty string when the top pick is not interactable.
            if (_picksOld.Count > 0 && _picksOld[0] is IInteractable) {
                return (_picksOld[0] as IInteractable).ToolTip;
            }
            return "";
        }

        internal bool IsPicked(Drawable drawable) {
            // Only the top pick counts; drawables further back in the list return false.
            return _picksOld.Count > 0 && _picksOld[0] == drawable;
        }
    }
}

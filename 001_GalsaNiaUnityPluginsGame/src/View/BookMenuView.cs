/*
 * Shows a 3D book as the game's menu. It instantiates the book prefab and draws four GUI screens
 * through the book's render camera: the left page, the right page, and the front and back faces of
 * the turning leaf. Application state changes show or hide the book, pause the game and queue zoom
 * or close animations. OpenView moves the two pages of each AbstractBookView between those screens
 * depending on whether the book opens, closes or flips, and OnBookAnimationDone puts them back on
 * the left and right screens when an animation ends. While any animation is queued, IsBlocking is
 * true and cursor picking and clicks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.PickingHelper;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;
using Action = System.Action;
using Object = UnityEngine.Object;
using Screen = GalsaNia.UnityPlugins.Game.GUI.Screen;

namespace GalsaNia.UnityPlugins.Game.View
{
    using ApplicationComponents;

    /// <summary>
    /// Declares four application components this view depends on; it also reaches others, such as
    /// the input and sound managers, through Application.
    /// </summary>
    [RequireApplicationComponent(typeof(GuiSystem))]
    [RequireApplicationComponent(typeof(ApplicationComponents.GuiElementFactory))]
    [RequireApplicationComponent(typeof(ResourceManager))]
    [RequireApplicationComponent(typeof(ApplicationComponents.CameraManager))]
    public class BookMenuView : AbstractApplicationComponent, IGuiSystem
    {
        #region flip direction

        /// <summary>
        /// Selects the flip animation, sound and page placement in OpenView. Only Left is tested
        /// there, so None and Right both take the right-flip branch.
        /// </summary>
        public enum FlipDirection
        {
            None = 0,
            Left = 1,
            Right = 2
        }

        #endregion

        #region AnimationJob

        /// <summary>
        /// Called with the job that reached the end of its clip, or that AbortBookAnimation skipped
        /// to the end.
        /// </summary>
        private delegate void AnimationDone(AnimationJob job);

        /// <summary>
        /// Plays a clip by sampling it onto the player's GameObject rather than through the
        /// Animation component's own playback. Time therefore advances only when UpdateAnimations
        /// calls Progress, scaled by the book's AnimationSpeed setting.
        /// </summary>
        private class AnimationJob
        {
            private readonly AnimationDone _callback;
            private readonly AnimationClip _clip;
            private readonly Animation _player;

            private float _time;

            public AnimationJob(Animation player, string name, AnimationDone callback)
            {
                _player = player;
                // The clip is looked up once by state name. Name later reports the clip's own
                // name, which is what AbortBookAnimation and the OnAnimationDone event use.
                _clip = _player[name].clip;
                _callback = callback;
            }

            public AnimationClip Clip
            {
                get { return _clip; }
            }

            public string Name
            {
                get { return _clip.name; }
            }

            public void ExecuteCallback()
            {
                // Jobs queued from state changes pass a null callback, so a missing callback is
                // allowed and simply does nothing.
                if (_callback != null)
                {
                    _callback(this);
                }
            }

            public void Progress(float dt)
            {
                // Time is clamped at the clip length, so the last frame is sampled exactly. For
                // example, a 1.0 s clip at time 0.9 with dt 0.3 samples at 1.0 and Done becomes
                // true.
                _time = Math.Min(_time + dt, _clip.length);
                Sample(_time);
            }

            /// <summary>
            /// Poses the object at any time without changing _time. It is used to snap the book to
            /// the first or last frame without queueing a job.
            /// </summary>
            public void Sample(float time)
            {
                _player.gameObject.SampleAnimation(_clip, time);
            }

            public bool Done
            {
                get { return _time >= _clip.length; }
            }
        }

        #endregion

        #region members

        /// <summary>
        /// Jobs run side by side and all advance each frame. While the list is non-empty,
        /// IsBlocking returns true and picking is suppressed.
        /// </summary>
        private readonly List<AnimationJob> _animations = new List<AnimationJob>();
        /// <summary>
        /// Rebuilt from both page screens on every stick change and cleared again afterwards, so it
        /// holds no state between calls.
        /// </summary>
        private readonly DirectionalPicking _controllerPickingHelper = new DirectionalPicking();

        /// <summary>
        /// Gap between the selection indicator and the picked element; UpdateIndicator adds it to
        /// the element's width.
        /// </summary>
        private const int INDICATOR_PADDING = 10;

        private GameObject _bookRootGO;
        private Transform _bookTf;
        private Transform _bookFlipPageTf;
        /// <summary>
        /// The in-game overlay part of the prefab. Whether it is active decides between in-game and
        /// main-menu sounds and whether leaving the menu plays the zoom-out.
        /// </summary>
        private Transform _bookIngame;
        /// <summary>
        /// Set only in the in-game menu state and null otherwise. ViewCam then falls back to the
        /// camera manager's current camera.
        /// </summary>
        private Camera _bookCam;
        /// <summary>
        /// Guards Show and Hide so that repeated calls do not subscribe, block or save the ambient
        /// light twice.
        /// </summary>
        private bool _active;

        private Screen _pageRootLeft;
        private Screen _pageRootRight;
        /// <summary>
        /// The front and back screens carry the pages on the turning leaf. They are updated and
        /// rendered only while the flip-page object is active.
        /// </summary>
        private Screen _pageRootFront;
        private Screen _pageRootBack;
        private Camera _pageCam;

        private GlobalGuiSettings _guiSettings;
        private GlobalSpecialMenuBookSettings _bookSettings;

        /// <summary>
        /// The element currently hovered or selected. It receives MouseLeave when it is replaced or
        /// cleared, and it is the parent of the indicator.
        /// </summary>
        private Drawable _mouseOverElement;

        /// <summary>
        /// Ambient light applied once the in-game screenshot is ready. When the book closes outside
        /// the "start" level, OnBookAnimationDone restores the value saved in Show.
        /// </summary>
        private static readonly Color INGAME_AMBIENT = new Color(0.31372549f, 0.1764706f, 0.10196079f);

        /// <summary>
        /// Set when a book animation finishes and cleared by the next RenderPages, which hides the
        /// flip page at that point.
        /// </summary>
        private bool _switchedPages;
        private Color _previousAmbientLight = Color.white;
        /// <summary>
        /// Exists only while the input type is Controller or Touch; otherwise it is null.
        /// </summary>
        private GuiSprite _indicator;

        public Camera BookCam
        {
            get { return _bookCam; }
        }

        public GlobalSpecialMenuBookSettings Settings
        {
            get { return _bookSettings; }
        }

        public AbstractBookView CurrentView
        {
            get { return _currentView; }
        }

        /// <summary>
        /// Creates the indicator when switching into controller or touch input, and destroys it
        /// when switching to any other input. Moving between Controller and Touch keeps the
        /// existing indicator. Its parent is the hovered element, or the right page screen when
        /// nothing is hovered, so InitPages must already have run.
        /// </summary>
        private void UpdateIndicator(InputType input)
        {
            if (_indicator == null && (input == InputType.Controller || input == InputType.Touch))
            {
                // The cast gives both operands of ?? a common type, so either object can become
                // the parent.
                var parent = (AbstractGuiElement)_mouseOverElement ?? _pageRootRight;

                _indicator = Application.GuiElementFactory.Create<GuiSprite>(
                    GetType().Name + "/Indicator",
                    parent
                    );
                _indicator.TextureAtlas = Application.GuiSystem.GetTexture("Common/selection_indicator");
                _indicator.HAnchor = _indicator.HOrigin = Container.HorizontalAlignment.Right;
                _indicator.VAnchor = _indicator.VOrigin = Container.VerticalAlignment.Center;
                _indicator.Width = 30;
                _indicator.Height = 15;
                _indicator.Visible = true;
                _indicator.Pickable = false;
            }
            else if(_indicator != null && input != InputType.Controller && input!= InputType.Touch)
            {
                Application.GuiElementFactory.Destroy(_indicator);
                _indicator = null;
            }
        }

        #endregion

        public BookMenuView(AbstractGameApplication app) : base(app)
        {
        }

        /// <summary>
        /// Raised with the clip name when a job queued by PlayBookAnimation finishes or is skipped
        /// to its end by AbortBookAnimation.
        /// </summary>
        public EventUtil<EventHandler<ItemEventArgs<string>>> OnAnimationDone =
            new EventUtil<EventHandler<ItemEventArgs<string>>>();

        /// <summary>
        /// The order matters. Pages need both the settings and the book root, the collider needs
        /// the Book transform, and the indicator needs the right page screen.
        /// </summary>
        public override void Init()
        {
            InitSettings();
            InitGOsandTfs();
            InitMeshCollider();
            InitPages();
            UpdateIndicator(Application.Config.Data.Input);
            base.Init();
        }

        /// <summary>
        /// Maps each page rectangle from the settings onto the shared page camera's render target.
        /// The scale is the target width divided by 1024; for example, a 2048-wide texture gives 2.
        /// </summary>
        private void InitPages()
        {
            var leftPageRect = _bookSettings.PageLeftScreenRect;
            var rightPageRect = _bookSettings.PageRightScreenRect;
            var frontPageRect = _bookSettings.PageFrontScreenRect;
            var backPageRect = _bookSettings.PageBackScreenRect;

            _pageCam = _bookRootGO.camera;

            var res = _pageCam.targetTexture.width / 1024f;

            _pageRootLeft = new Screen(this, _pageCam);
            _pageRootLeft.SetScreenDimensions(leftPageRect.Width, leftPageRect.Height);
            _pageRootLeft.SetTargetRect((UnityEngine.Rect)leftPageRect, res);


            _pageRootRight = new Screen(this, _pageCam);
            _pageRootRight.SetScreenDimensions(rightPageRect.Width, rightPageRect.Height);
            _pageRootRight.SetTargetRect((UnityEngine.Rect)rightPageRect, res);

            _pageRootFront = new Screen(this, _pageCam);
            _pageRootFront.SetScreenDimensions(frontPageRect.Width, frontPageRect.Height);
            _pageRootFront.SetTargetRect((UnityEngine.Rect)frontPageRect, res);

            _pageRootBack = new Screen(this, _pageCam);
            _pageRootBack.SetScreenDimensions(backPageRect.Width, backPageRect.Height);
            _pageRootBack.SetTargetRect((UnityEngine.Rect)backPageRect, res);

        }

        /// <summary>
        /// Poses the book fully open, bakes the skinned page mesh into a MeshCollider, then resets
        /// the book to frame 0. Raycasts therefore always hit the pages in their open shape, and
        /// the UV coordinates of the hit that UpdateSelectedItem uses are only available on a
        /// MeshCollider.
        /// </summary>
        private void InitMeshCollider()
        {
            var animation = _bookTf.GetComponent<Animation>();

            var job = new AnimationJob(animation, "open", null);
            job.Sample(job.Clip.length);
            var children = _bookTf.Find("buchseiten");
            var bakedMesh = new Mesh();
            var skinnedMesh = children.GetComponent<SkinnedMeshRenderer>();
            skinnedMesh.BakeMesh(bakedMesh);
            children.gameObject.AddComponent<MeshCollider>().sharedMesh = bakedMesh;
            job.Sample(0f);
        }

        /// <summary>
        /// Instantiates the book prefab under the generated root and caches the Book, turning-leaf
        /// and IngameView transforms. The leaf stays hidden until a flip starts.
        /// </summary>
        private void InitGOsandTfs()
        {
            var go = Application.ResourceManager.GetPrefab("GUI/Special_Menu_Book");
            _bookRootGO = Object.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
            _bookRootGO.transform.parent = Application.GeneratedGameObject.transform;
            _bookTf = _bookRootGO.transform.FindChild("Book");
            _bookFlipPageTf = _bookTf.Find("Blaetterseite_LP");
            _bookIngame = _bookRootGO.transform.FindChild("IngameView");
            _bookFlipPageTf.gameObject.SetActive(false);

            var ingameView = _bookRootGO.transform.FindChild("IngameView");
            var cam = ingameView.FindChild("Camera");

            // Hands the effect manager to the image effects on the in-game camera.
            cam.GetComponent<ImageEffects>().SetComponent(Application.EffectManager);
        }

        private void InitSettings()
        {
            _guiSettings = Application.ResourceManager.GetResource<GlobalGuiSettings>("GUI/Settings");
            _bookSettings = Application.ResourceManager
                .GetResource<GlobalSpecialMenuBookSettings>("GUI/SpecialBookMenuView/Settings");
        }

        /// <summary>
        /// Routes state changes. Start and MainMenu show the bare book. IngameMenu pauses the game,
        /// shows the overlay with a zoom-in and a screenshot backdrop. Ingame zooms out, or drops
        /// pending jobs and hides. Loading plays the close animation when coming from a menu.
        /// </summary>
        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            if(newState == ApplicationState.Start)
            {
                // Frame 0 of "open" is the closed pose, so the start screen begins with a closed
                // book.
                AnimationJob openJob = new AnimationJob(_bookTf.GetComponent<Animation>(), "open", null);
                openJob.Sample(0f);
                Show();

                _bookIngame.gameObject.SetActive(false);
                _bookFlipPageTf.gameObject.SetActive(false);

                _bookCam = null;
            }
            else if (newState == ApplicationState.MainMenu)
            {
                Show();

                _bookIngame.gameObject.SetActive(false);
                _bookFlipPageTf.gameObject.SetActive(false);

                _bookCam = null;
            }
            else if (newState == ApplicationState.IngameMenu)
            {
                Show();
                // This pause is undone by OnZoomOutAnimationDone when the zoom-out or close
                // animation finishes.
                Application.Pause(PauseOperations.Pause);

                _bookIngame.gameObject.SetActive(true);

                var animation = _bookIngame.GetComponentInChildren<Animation>();
                if(animation != null)
                {
                    // Queued without a callback; while it runs, IsBlocking keeps input picking
                    // off.
                    _animations.Add(new AnimationJob(animation, "IngameZoomIn", null));
                }

                _bookFlipPageTf.gameObject.SetActive(false);

                _bookCam = _bookIngame.GetComponentInChildren<Camera>();
                if (!_bookCam.enabled)
                {
                    _bookCam.enabled = true;
                }

                _bookCam.depthTextureMode = DepthTextureMode.Depth;

                var fx = _bookCam.GetComponent<FullScreenTexture>();

                // Captures the game view; the callback puts the plain and blurred screenshots on
                // the overlay camera's FullScreenTexture, and the ready event then changes the
                // ambient light.
                Application.CameraManager.ScreenShot(
                    
                    (rt) =>
                    {
                        fx.SetTexture(
                            CameraManager.ScreenShotTexture, 
                            CameraManager.ScreenShotBlurTexture);
                    },
                    true, 3, 0.4f
                    )
                    .ScreenshotReady += OnIngameScreenshotReady;
            }
            else if (newState == ApplicationState.Ingame)
            {
                // Zooms out only if the overlay is showing; the callback then unpauses and hides
                // the book.
                if (_bookIngame.gameObject.activeInHierarchy)
                {
                    var animation = _bookIngame.GetComponentInChildren<Animation>();
                    if(animation != null)
                    {
                        _animations.Add(new AnimationJob(
                            animation,
                            "IngameZoomOut",
                            new AnimationDone(OnZoomOutAnimationDone)
                            ));
                    }
                }
                else if(_animations.Count > 0)
                {
                    _animations.Clear();
                    Hide();
                }
            }
            else if (newState == ApplicationState.Loading)
            {
                if (_bookTf.gameObject.activeInHierarchy)
                {
                    if(_currentView!=null)
                    {
                        _currentView.CloseAllNotifications();
                    }
                    // Only a book left open from a menu is closed with an animation. Its callback
                    // is the zoom-out handler, so the book unpauses and hides when the animation
                    // ends.
                    if (oldState == ApplicationState.IngameMenu || oldState == ApplicationState.MainMenu)
                    {
                        var animation = _bookTf.GetComponent<Animation>();

                        if(animation != null)
                        {
                            _animations.Add(new AnimationJob(
                                animation,
                                "close",
                                new AnimationDone(OnZoomOutAnimationDone)
                                ));
                        }
                    }
                }

            }
        }

        private void OnIngameScreenshotReady(object sender, EventArgs e)
        {
            
            RenderSettings.ambientLight = INGAME_AMBIENT;
        }

        /// <summary>
        /// Shared by the zoom-out and the close-on-loading jobs. It balances the pause taken for
        /// the in-game menu.
        /// </summary>
        private void OnZoomOutAnimationDone(AnimationJob job)
        {
            Application.UnPause(PauseOperations.Pause);
            Hide();
        }

        /// <summary>
        /// Subscribed only in controller mode while the book is shown. A move needs a current
        /// element to start from; the right page is offset by the left page's width so both pages
        /// form one plane. The vertical test runs last and overrides the horizontal one. For
        /// example, (0.9, 0.5) selects Up.
        /// </summary>
        private void OnMainVectorChanged(Vector2 mainVector)
        {
            if (Application.GuiSystem.HasPicks())
                return;
            
            if (_mouseOverElement != null)
            {
                _controllerPickingHelper.Clear();
                _controllerPickingHelper.CollectPickables(_pageRootLeft, _mouseOverElement);
                _controllerPickingHelper.CollectPickables(_pageRootRight, _mouseOverElement, _pageRootLeft.Width);

                Drawable pick = null;

                if (Mathf.Abs(mainVector.x) > 0.8f)
                {
                    if (mainVector.x > 0)
                    {
                        pick = _controllerPickingHelper.Right();
                    }else
                    {
                        pick = _controllerPickingHelper.Left();
                    }
                }

                if(Mathf.Abs(mainVector.y) > 0.2f)
                {
                    if(mainVector.y > 0)
                    {
                        pick = _controllerPickingHelper.Up();
                    }else
                    {
                        pick = _controllerPickingHelper.Down();
                    }
                }

                // show icon (icon is bound to the mouseover element, so it should switch elements too)
                if(pick != null)
                {
                    PickDrawable(pick);
                }

                _controllerPickingHelper.Clear();
            }
        }

        /// <summary>
        /// Plays a named sound from the book settings and logs a warning when the sound is missing
        /// or cannot be played. The sound object is parented under the generated root.
        /// </summary>
        private void PlaySfx(string name)
        {
            var rectSfx = _bookSettings.GetSfx(name);
            if (rectSfx == null)
            {
                UnityLogger.Log(this, "Missing sfx for: '" + name + "'", UnityLogger.Level.Warning);
                return;
            }
            var sfxGo = Application.SoundManager.PlaySfx(rectSfx, includeGlobalFade: false);
            if (sfxGo == null)
            {
                UnityLogger.Log(this, "Couldn't paly sfx.", UnityLogger.Level.Warning);
                return;
            }
            sfxGo.transform.parent = Application.GeneratedGameObject.transform;
        }

        /// <summary>
        /// Closes the book instantly with no animation, callback or sound. Queued jobs are dropped,
        /// the book snaps to its closed pose, and the old view's pages are detached at once.
        /// </summary>
        internal void ForceClose()
        {
            _animations.Clear();
            SampleBookAnimation("open");
            _prevView = _currentView;
            if (_prevView != null)
            {
                _prevView.PageLeft.Parent = null;
                _prevView.PageRight.Parent = null;
                _prevView.CloseAllNotifications();
            }
            ClearPicking();
            _currentView = null;
        }

        /// <summary>
        /// Chooses the transition from the old and new views. With no old view the book opens, with
        /// no new view it closes, and otherwise it flips. Pages first go to temporary screens;
        /// OnBookAnimationDone then moves the new view's pages onto the left and right screens.
        /// </summary>
        internal virtual void OpenView(AbstractBookView view, FlipDirection flipDir = FlipDirection.Left)
        {
            if (_currentView == view)
            {
                return;
            }

            // A pending close is jumped to its end and its callback runs, so reopening during a
            // close does not leave that job queued.
            AbortBookAnimation("close");

            _prevView = _currentView;
            _currentView = view;

            if (_currentView != null)
            {
                // The new view is shown before its pages are attached to any screen.
                _currentView.Show();
            }

            if (_prevView == null)
            {
                if (_currentView != null)
                {
                    _currentView.PageLeft.Parent = _pageRootLeft;
                    _currentView.PageRight.Parent = _pageRootRight;
                }
                PlayBookAnimation("open");
                if (_bookIngame.gameObject.activeSelf)
                {
                    PlaySfx("open_ingamemenu");
                }
                else
                {
                    PlaySfx("open_mainmenu");
                }
            }
            else if (_currentView == null)
            {
                _prevView.CloseAllNotifications();
                PlayBookAnimation("close");
                if (_bookIngame.gameObject.activeSelf)
                {
                    PlaySfx("close_ingamemenu");
                }
                else
                {
                    PlaySfx("close_mainmenu");
                }
            }
            else
            {
                // The turning leaf becomes visible for the flip. RenderPages hides it again on the
                // frame after the animation ends.
                _bookFlipPageTf.gameObject.SetActive(true);

                if (flipDir == FlipDirection.Left)
                {
                    PlayBookAnimation("flip_left");
                    PlaySfx("flip_page_left");
                    if (_prevView != null)
                    {
                        // Left flip: the old right page rides on the leaf's front and the new left
                        // page on its back, while the new right page already sits underneath.
                        _prevView.PageRight.Parent = _pageRootFront;
                    }
                    if (_currentView != null)
                    {
                        _currentView.PageLeft.Parent = _pageRootBack;
                        _currentView.PageRight.Parent = _pageRootRight;
                    }
                }
                else
                {
                    PlayBookAnimation("flip_right");
                    PlaySfx("flip_page_right");
                    // Right flip mirrors this: the old left page goes on the leaf's back and the
                    // new right page on its front.
                    if (_prevView != null)
                    {
                        _prevView.PageLeft.Parent = _pageRootBack;
                    }
                    if (_currentView != null)
                    {
                        _currentView.PageLeft.Parent = _pageRootLeft;
                        _currentView.PageRight.Parent = _pageRootFront;
                    }
                }
            }
        }

        /// <summary>
        /// FindAll returns a separate list, so removing jobs while looping over it is allowed. Each
        /// matching job is posed at its last frame and its callback runs before removal.
        /// </summary>
        private void AbortBookAnimation(string name)
        {
            var anis = _animations.FindAll((job) => job.Name == name);
            foreach (var ani in anis)
            {
                ani.Sample(ani.Clip.length);
                ani.ExecuteCallback();
                _animations.Remove(ani);
            }
        }

        #region show & hide

        /// <summary>
        /// Saves the ambient light so it can be restored on close. In controller mode it subscribes
        /// to stick changes and blocks GUI interaction on Control.
        /// </summary>
        public void Show()
        {
            if (!_active)
            {
                _previousAmbientLight = RenderSettings.ambientLight;
                _bookRootGO.SetActive(true);
                _active = true;

                if (Application.InputManager.IsController())
                {
                    Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;
                }

                if(Control != null)
                    Control.BlockInteraction(BlockOperations.Gui);
            }
        }

        /// <summary>
        /// Reverses Show. It also closes the current view's notifications and sends MouseLeave to
        /// the hovered element so no hover survives a hidden book.
        /// </summary>
        public void Hide()
        {
            if (_active)
            {
                if (Application.InputManager.IsController())
                {
                    Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;
                }

                if (Control != null)
                    Control.UnblockInteraction(BlockOperations.Gui);
                if (_currentView != null)
                {
                    _currentView.CloseAllNotifications();
                }
                _bookRootGO.SetActive(false);
                if (_mouseOverElement != null)
                {
                    _mouseOverElement.MouseLeave();
                }
                _mouseOverElement = null;
                _active = false;
            }
        }

        #endregion

        /// <summary>
        /// Callbacks run inside the loop, and finished jobs are removed only afterwards. For
        /// example, at AnimationSpeed 2 and a 0.016 s frame, a 1 s clip advances 0.032 per frame
        /// and finishes on frame 32.
        /// </summary>
        private void UpdateAnimations()
        {
            foreach (var job in _animations)
            {
                job.Progress(Application.GuiSystem.DeltaTime * _bookSettings.AnimationSpeed);
                if (job.Done)
                {
                    job.ExecuteCallback();
                }
            }
            _animations.RemoveAll((job) => job.Done);
        }

        /// <summary>
        /// Poses the book at a clip's first frame without queueing. The callback passed here never
        /// runs.
        /// </summary>
        private void SampleBookAnimation(string name)
        {
            var ani = new AnimationJob(_bookTf.GetComponent<Animation>(), name, OnBookAnimationDone);
            ani.Sample(0f);
        }

        /// <summary>
        /// Queues the clip from time 0; UpdateAnimations advances it.
        /// </summary>
        private void PlayBookAnimation(string name)
        {
            var ani = new AnimationJob(_bookTf.GetComponent<Animation>(), name, OnBookAnimationDone);
            _animations.Add(ani);
        }

        /// <summary>
        /// Detaches the previous view's pages and attaches the current view's pages to the left and
        /// right screens. When the book has closed outside the "start" level, it restores the
        /// ambient light saved by Show.
        /// </summary>
        private void OnBookAnimationDone(AnimationJob job)
        {
            if (_prevView != null)
            {
                _prevView.PageLeft.Parent = null;
                _prevView.PageRight.Parent = null;
            }

            if (_currentView != null)
            {
                _currentView.PageLeft.Parent = _pageRootLeft;
                _currentView.PageRight.Parent = _pageRootRight;
            }
            else
            {
                if(UnityEngine.Application.loadedLevelName != "start")
                {
                    RenderSettings.ambientLight = _previousAmbientLight;
                }
            }
            _switchedPages = true;
            OnAnimationDone.Invoke(this, new ItemEventArgs<string>(job.Name));
        }

        /// <summary>
        /// Runs only while shown. Animations advance last, so page moves and the leaf hiding from a
        /// finished animation take effect on the next frame's update and render.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_active)
            {
                UpdatePicking();
                UpdatePages();
                RenderPages();
                ValidateRTs();
                UpdateAnimations();
            }
        }

        /// <summary>
        /// In controller mode the stick drives selection through OnMainVectorChanged instead. When
        /// the main GUI system holds a pick, the book drops its own hover so only one system holds
        /// a hover at a time.
        /// </summary>
        private void UpdatePicking()
        {
            if(Application.InputManager.IsController())
                return;
            if(!Application.GuiSystem.HasPicks())
            {
                HandleUserInput();
            }
            else
            {
                if(_mouseOverElement != null)
                {
                    _mouseOverElement.MouseLeave();
                    _mouseOverElement = null;
                }
            }
        }

        /// <summary>
        /// Skipped on PS3. While the in-game overlay is showing and the blur texture reports a zero
        /// native pointer, the screenshot is taken again and fed to the overlay.
        /// </summary>
        private void ValidateRTs()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.PS3)
                return;

            if (_active && _bookIngame.gameObject.activeInHierarchy)
            {
                var fx = _bookCam.GetComponent<FullScreenTexture>();
                CameraManager.ScreenShotBlurTexture.GetNativeTexturePtr();
                if (CameraManager.ScreenShotBlurTexture.GetNativeTexturePtr() == (IntPtr)0)
                {
                    Application.CameraManager.ScreenShot(

                        (rt) =>
                        {
                            fx.SetTexture(
                                CameraManager.ScreenShotTexture, 
                                CameraManager.ScreenShotBlurTexture);
                        },
                        true, 3, 0.4f
                        );
                }
            }
        }

        /// <summary>
        /// Front and back are drawn only while the leaf is active; the leaf is hidden first if an
        /// animation finished last frame.
        /// </summary>
        private void RenderPages()
        {
            if (_switchedPages)
            {
                _bookFlipPageTf.gameObject.SetActive(false);
                _switchedPages = false;
            }
            _pageRootLeft.Render();
            _pageRootRight.Render();
            if (_bookFlipPageTf.gameObject.activeInHierarchy)
            {
                _pageRootFront.Render();
                _pageRootBack.Render();
            }
        }

        private void UpdatePages()
        {
            _pageRootLeft.Update(Application.GuiSystem.DeltaTime);
            _pageRootRight.Update(Application.GuiSystem.DeltaTime);
            if (_bookFlipPageTf.gameObject.activeInHierarchy)
            {
                _pageRootFront.Update(Application.GuiSystem.DeltaTime);
                _pageRootBack.Update(Application.GuiSystem.DeltaTime);
            }
        }

        #region input handling

        /// <summary>
        /// Finds the element under the cursor, which is null when nothing is hit or an animation is
        /// running, and makes it the hovered element.
        /// </summary>
        private void HandleUserInput()
        {
            var picked = UpdateSelectedItem();
            PickDrawable(picked);
        }

        /// <summary>
        /// Ignored in the Credits state. The hover changes only for a new element that the GUI
        /// system accepts as pickable. The new element gets MouseEnter before the old one gets
        /// MouseLeave, and an IInteractable also sets the mouse-over tooltip.
        /// </summary>
        public void PickDrawable(Drawable picked)
        {
            if (Application.ApplicationState == ApplicationState.Credits)
                return;
            if (picked != _mouseOverElement && Application.GuiSystem.IsPickable(picked))
            {
                if (picked != null)
                {
                    picked.MouseEnter();
                    UpdateIndicator(picked);
                    if ((picked) is IInteractable)
                    {
                        Application.InGameViewManager.MouseOverTextView.MouseOverText = (picked as IInteractable).ToolTip;
                    }

                }
                if (_mouseOverElement != null)
                {
                    _mouseOverElement.MouseLeave();
                }
                _mouseOverElement = picked;

            }
        }

        /// <summary>
        /// Attaches the indicator to the picked element at the same depth, on its left side. For
        /// example, a width of 200 gives X = -210.
        /// </summary>
        private void UpdateIndicator(Drawable picked)
        {
            if(_indicator != null && picked != null)
            {
                _indicator.Parent = picked;
                _indicator.ZDepth = picked.ZDepth;
                _indicator.X = -1 * (picked.Width + INDICATOR_PADDING);
                _indicator.Y = 0;
            }
        }

        /// <summary>
        /// The in-game overlay camera if one is set, otherwise the camera manager's current camera.
        /// It is null while the book is hidden.
        /// </summary>
        private Camera ViewCam
        {
            get
            {
                if (_active)
                {
                    if (_bookCam != null)
                    {
                        return _bookCam;
                    }
                    if (Application.CameraManager.CurrentCamera != null)
                    {
                        return Application.CameraManager.CurrentCamera.Camera;
                    }

                }
                return null;
            }
        }

        /// <summary>
        /// Casts a ray from the cursor, at most 10 units long and only against the "Gui" layer,
        /// onto the baked page collider. The hit UV is converted into left-screen coordinates to
        /// choose the page. For example, a left page 512 wide and x = 600 select the right page.
        /// Both pages are then picked with the same UV, and each screen maps it through its own
        /// rectangle.
        /// </summary>
        private Drawable UpdateSelectedItem()
        {
            if (!IsBlocking() && ViewCam != null)
            {
                var pos = Application.InputManager.CursorPosition;
                if (pos != null)
                {
                    var angle = (Vector3)Application.InputManager.CursorPosition.Value;
                    RaycastHit hit;
                    if (Physics.Raycast(ViewCam.ScreenPointToRay(angle), out hit, 10, 1 << LayerMask.NameToLayer("Gui")))
                    {
                        var screenPos = _pageRootLeft.UVToScreen(hit.textureCoord);
                        if (screenPos.x <= _pageRootLeft.ScreenRect.width)
                        {
                            return this.Pick<Drawable>(_pageRootLeft, hit.textureCoord);
                        }
                        return this.Pick<Drawable>(_pageRootRight, hit.textureCoord);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts the candidates by their own comparison order and returns the first visible one. It
        /// returns null while any animation is queued.
        /// </summary>
        private T Pick<T>(Screen screen, Vector2 position) where T : Drawable
        {
            if (!IsBlocking())
            {
                var scrPos = screen.UVToScreen(position);
                var pickables = screen.Pick<T>(scrPos);
                var sortedList = pickables.ToList();
                sortedList.Sort();
                foreach (var pickedElement in sortedList)
                {
                    if (pickedElement != null && pickedElement.Visible)
                    {
                        return pickedElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up the parent chain recursively and returns the first Page ancestor.
        /// </summary>
        private Page GetPage(AbstractGuiElement element)
        {
            if (element.Parent != null && element.Parent is Page)
            {
                return element.Parent as Page;
            }
            return GetPage(element.Parent);
        }

        #endregion

        /// <summary>
        /// Fonts are resolved against the global GUI settings loaded in InitSettings.
        /// </summary>
        public GuiFont GetFont(string name)
        {
            return Application.ResourceManager.GetFont(name, _guiSettings);
        }

        public string Localize(string key)
        {
            return Application.ResourceManager.GetLocalizedString(key);
        }

        /// <summary>
        /// Unsubscribes from stick changes on Controller-to-Mouse. It subscribes on
        /// Mouse-to-Controller only while the book is shown, because Show subscribes otherwise. The
        /// indicator is updated for every change.
        /// </summary>
        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            if (oldConfig.Input == InputType.Controller && newConfig.Input == InputType.Mouse)
            {
                Application.InputManager.OnMainVectorChanged -= OnMainVectorChanged;
            }
            if (_active && oldConfig.Input == InputType.Mouse && newConfig.Input == InputType.Controller)
            {
                Application.InputManager.OnMainVectorChanged += OnMainVectorChanged;
            }
            UpdateIndicator(newConfig.Input);
        }

        /// <summary>
        /// Returns true whenever the book is shown, even when no click happened, so callers treat
        /// the input as taken by the book. The click itself needs a hovered element, no running
        /// animation, and IsClickable when the element is an IInteractable.
        /// </summary>
        public bool Clicked()
        {
            if (_active && _mouseOverElement != null && !IsBlocking())
            {
                bool interactable = true;
                if ((_mouseOverElement) is IInteractable)
                {
                    IInteractable obj = ((_mouseOverElement) as IInteractable);
                    interactable = obj.IsClickable();
                }
                if (interactable)
                {
                    _mouseOverElement.Click();
                    UpdateIndicator(_mouseOverElement);
                    return true;
                }
            }
            return _active;
        }

        internal bool PickedInteractable()
        {
            return _mouseOverElement != null && _mouseOverElement is IInteractable;
        }

        /// <summary>
        /// Raycasts and updates the hover immediately, whatever the input mode, then returns the
        /// hovered element.
        /// </summary>
        internal object UpdatePickingAndGetObject()
        {
            HandleUserInput();
            return _mouseOverElement;
        }

        /// <summary>
        /// Any queued job counts, including zoom animations queued without callbacks.
        /// </summary>
        internal bool IsBlocking()
        {
            return _animations.Count > 0;
        }

        internal bool HasPicks()
        {
            return _mouseOverElement != null;
        }

        /// <summary>
        /// Sends MouseLeave before clearing so the element can reset its hover state.
        /// </summary>
        internal void ClearPicking()
        {
            if (_mouseOverElement != null)
            {
                _mouseOverElement.MouseLeave();
            }
            _mouseOverElement = null;
        }

        #region depth of field

        public object DepthOfField
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// The previous view is kept until a book animation finishes, so OnBookAnimationDone can
        /// detach its pages then.
        /// </summary>
        private AbstractBookView _currentView;
        private AbstractBookView _prevView;
    }
}

/*
 * Shows a queue of splash screens over a background sprite while the application is in the Splash
 * state. Entering Splash shows the background, starts the first screen and registers a main-action
 * handler that skips screens. Next hides the current screen; its done callback destroys it and
 * sets a flag, so the following OnUpdate dequeues and starts the next screen. When the queue is
 * empty, Next switches the application to Start. Any other state hides and destroys the current
 * screen and the background.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.SplashScreens;
using GalsaNia.UnityPlugins.Game.InputProvider;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View {
  [RequireApplicationComponent(typeof(GuiSystem))]
  public class SplashScreenView : AbstractApplicationComponent {
    
    /// <summary>
    /// Filled in Init; each screen is dequeued, so it is shown at most once per view.
    /// </summary>
    private readonly Queue<ISplashScreen> _screens = new Queue<ISplashScreen>();
    /// <summary>
    /// _next is set by the hide callback and consumed in OnUpdate, so the next screen starts in the
    /// frame update rather than inside the effect callback.
    /// </summary>
    private bool _visible = false, _next = false;
    private GuiSprite _background;
    private ISplashScreen _current = null;

    public SplashScreenView(AbstractGameApplication application) : base(application) { }

    public override void Init() {
      InitBackground();
      InitSplashScreens();

      base.Init();
    }

    protected virtual void InitSplashScreens() {
      // Name and resource both come from the runtime type name, so a subclass looks up its own
      // images; overriding this method replaces all three screens.
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/ng", GetType().Name + "/ng"));
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/ka", GetType().Name + "/ka"));
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/unity", GetType().Name + "/unity"));
    }

    private void InitBackground() {
      _background = this.Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/Background",
        Application.GuiSystem.SafeFrame);
      _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info);
      _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, false, true));
      _background.Visible = false;

    }

    #region application state handling
    /// <summary>
    /// Other states hide only when visible, so repeated state changes do not hide twice.
    /// </summary>
    public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
      // show everything on splash state
      if(newState == ApplicationState.Splash) {
        Show();
        return;
      }

      if(_visible) {
        Hide();
      }
    }

    #endregion

    #region per frame update & handling
    public override void OnUpdate() {
      base.OnUpdate();

      if(_current != null) {
        _current.Update(Application.GuiSystem.DeltaTime);
      }

      if(_next) {
        ShowNext();
      }
    }

    #endregion

    #region showing and hidings
    private void Show() {
      _visible = true;

      // background
      _background.Show(false);

      Next();
      Application.InputManager.RegisterAction(InputAction.MainAction, OnMainActionHandler, 50);

    }

    /// <summary>
    /// With no current screen, the first one is shown at once. With screens left, the current one
    /// fades out and FlagShowNext runs when it finishes. With none left, the current screen is not
    /// hidden here.
    /// </summary>
    public void Next() {
      if(_current == null) {
        ShowNext();
        return;
      }

      if(_screens.Count > 0) {
        HideAndDetroy(FlagShowNext);
      } else {
        Application.SetApplicationState(ApplicationState.Start);
      }
    }

    private void FlagShowNext() {
      _next = true;

      if(_current != null) {
        _current.Destroy();
      }
    }

    private void ShowNext() {
      _next = false;

      // Init must come before Show, since the screen creates its sprite in Init.
      _current = _screens.Dequeue();
      _current.Init(this, this.Application.GuiElementFactory, this.Application.GuiSystem, 
        this.Application.ResourceManager);

      _current.Show();
    }

    private void HideAndDetroy(Action done = null) {
      if(_current != null) {
        _current.Hide(done);
      }
      else {
        if(done != null) {
          done();
        }
      }
    }

    /// <summary>
    /// Unregisters with the same action and priority used in Show; the screen is hidden without a
    /// callback and destroyed immediately.
    /// </summary>
    private void Hide() {
      Application.InputManager.UnRegisterAction(InputAction.MainAction, OnMainActionHandler, 50);

      _current.Hide();
      _current.Destroy();

      _background.Hide(false);

      _visible = false;
    }
    #endregion

    #region handling action events

    /// <summary>
    /// Returns true only for an unhandled press, even when no screen is current.
    /// </summary>
    private bool OnMainActionHandler(InputAction action, InputManager.InputState state, bool handled) {
      if(!handled && state == InputManager.InputState.Pressed) {     
        if(_current != null) {
          _current.Skip();
        }
        return true;
      }
      return false;
    }

    #endregion

    #region decll. of splash screens
    /// <summary>
    /// A screen is initialized, then shown and updated each frame, then hidden with an optional
    /// done callback and finally destroyed.
    /// </summary>
    public interface ISplashScreen {
      void Init(SplashScreenView view, GuiElementFactory factory, GuiSystem guisystem, 
        ResourceManager manager);

      void Show();

      void Update(float delta);

      void Skip();

      void Hide(Action done = null);

      void Destroy();
    }
    #endregion

  }
}

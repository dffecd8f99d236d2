using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.GUI.SplashScreens {
  public class ImageSplashScreen : SplashScreenView.ISplashScreen {

    private readonly string _name, _resource;

    private SplashScreenView _view;
    private GuiElementFactory _factory;
    private GuiSprite _image;
    private float _duration = 5.0f;
    
    public ImageSplashScreen(string name, string resource) {
      _name = name;
      _resource = resource;
    }

    public void Init(SplashScreenView view, GuiElementFactory factory, GuiSystem guisystem, ResourceManager manager) {
      _view = view;
      _factory = factory;
      // create the sprite
      _image = factory.Create<GuiSprite>(_name, guisystem.SafeFrame);
      // One below Info keeps the image on the z side just below the background.
      _image.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info) - 1;
      _image.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, false, true));
      _image.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, false, true));

      _image.HAnchor = Container.HorizontalAlignment.Center;
      _image.HOrigin = Container.HorizontalAlignment.Center;
      _image.VAnchor = Container.VerticalAlignment.Center;
      _image.VOrigin = Container.VerticalAlignment.Center;

      // load the image
      Texture2D image = manager.GetGuiTexture(_resource);
      // If the texture is missing, the sprite keeps its default size and has no atlas.
      if(image != null) {
        _image.Width = image.width;
        _image.Height = image.height;
        _image.TextureAtlas = image;
      }
    }

    /// <summary>
    /// Shows this splash screen.
    /// </summary>
    public void Show() {
      _image.Show(false);
    }

    /// <summary>
    /// Updates the screen.
    /// </summary>
    /// <param name="delta">Delta update</param>
    public void Update(float delta) {
       // do not update any timers while the splash screen is blocking
      // more or less for all mouse inputs
        if(_image == null || _image.IsBlocking() || _duration == -1f) {
        // A duration of -1 marks the screen as finished, so Next is not called twice.
        return;
      }

      // this splashscreen will fade out automatically, when time is up
      if(_duration > 0) {
        // The timer does not run while the fade effects block input.
        _duration -= delta;
      } else {
        // Next is called once, and the screen is then marked as done.
        _view.Next();
        _duration = -1;
      }
    }

    /// <summary>
    /// Skips this screen if not blocked.
    /// </summary>
    public void Skip() {
        // A skip during a fade is ignored.
        if(_image != null && !_image.IsBlocking()) {
        _view.Next();
      }
    }

    /// <summary>
    /// Hides this splash screen using an recursive callback.
    /// </summary>
    /// <param name="done">The callback (null)</param>
    public void Hide(Action done = null) {
      // using a longer method notation for valid syntax on unity3d
      if(done != null) {
        // The handler is added and never removed, so the callback fires on every later effect
        // completion of this sprite.
        _image.OnEffectDone += delegate { done(); };
      }
      _image.Hide(false);
    }

    /// <summary>
    /// Destroys an image we no longer need.
    /// </summary>
    public void Destroy() {
      // After Destroy, _image is null, so Update and Skip return, but Show or Hide would throw.
      _factory.Destroy(_image, false);
      _image = null;
    }
  }
}

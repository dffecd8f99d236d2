/*
 * Shows a full-screen background on the loading layer whenever the application state becomes
 * Loading, and hides it on any other state. SetTargetedChapter loads a texture chosen from the
 * view name and chapter, and uses black when none exists. When the hide effect finishes, the
 * texture is unloaded and the color reset to black, so the image is gone until SetTargetedChapter
 * runs again.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;

namespace GalsaNia.UnityPlugins.Game.View
{
  [RequireApplicationComponent(typeof(GuiSystem))]
  public class LoadingScreenView : AbstractApplicationComponent
  {
    #region Fields
    private GuiSprite _background;
    #endregion Fields

    #region Construction
    public LoadingScreenView(AbstractGameApplication application) : base(application) { }

    public override void Init()
    {
      InitBackground();
      base.Init();
    }
    #endregion Construction

    #region Event Handling
    /// <summary>
    /// Overriding this changes both the property path of the background and the prefix of the
    /// texture lookup.
    /// </summary>
    protected virtual string GetViewName()
    {
      return "LoadingScreenView";
    }

    public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
    {
      base.OnApplicationStateChanged(oldState, newState);

      if (newState == ApplicationState.Loading)
      {
        Show();
      }
      else
      {
        // Runs on every transition to a state other than Loading, even when the background is not
        // showing.
        Hide();
      }
    }

    #endregion Event Handling

    #region GUI
    private void InitBackground()
    {
      // Parented to the whole screen rather than the safe frame.
      _background = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetViewName() + @"/Background", Application.GuiSystem.Screen);
      _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Loading);
      _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
      _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
      _background.OnEffectDone += OnEffectDoneHandler;
      _background.Substantial = false;
    }

    public void SetTargetedChapter(String chapername)
    {
      // For example, chapter "e04c02" looks up "LoadingScreenView/e04c02".
      _background.TextureAtlas = Application.ResourceManager.GetGuiTexture(GetViewName() + "/" + chapername);
      if (_background.TextureAtlas != null)
      {
        _background.Color = Color.white;
      }
      else
      {
        _background.Color = Color.black;
      }
    }

    protected virtual void Show()
    {
      _background.Show(false);
    }

    protected virtual void Hide()
    {
      _background.Hide(false);
    }

    private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
    {
      // Finished show effects are ignored; only a completed hide releases the texture.
      if (args.Value == "hide" && _background.TextureAtlas != null)
      {
        Application.ResourceManager.UnloadResource(_background.TextureAtlas);
        _background.TextureAtlas = null;
        _background.Color = Color.black;
      }
    }
    #endregion GUI
  }
}

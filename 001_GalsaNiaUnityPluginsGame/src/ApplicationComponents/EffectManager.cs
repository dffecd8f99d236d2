/*
 * Keeps one lazily created instance per image effect type and enables or disables the registered
 * ImageEffects targets. A target is enabled only when at least one effect supports the current
 * quality and the target is interested in the effects. Creating an effect, changing the quality in
 * the configuration and registering a target all re-evaluate that state. A scene change forgets
 * all targets. A game context change drops every effect except anti-aliasing, which is created
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
  public class EffectManager : AbstractApplicationComponent
  {
    /// <summary>
    /// Created in Init; RegisterTarget checks it for null because targets can register before Init.
    /// </summary>
    private Dictionary<Type, ImageEffectImplementation> imageEffects;

    private HashSet<ImageEffects> targets;
    /// <summary>
    /// Number of effects that support the quality last passed to UpdateTargets; RegisterTarget
    /// reuses it.
    /// </summary>
    private int _supportedEffects = 0; 

    public EffectManager(AbstractGameApplication application)
      : base(application)
    {
      this.targets = new HashSet<ImageEffects>();
    }

    public IEnumerable<ImageEffectImplementation> RetrieveEffects()
    {
      return imageEffects.Values;
    }

    public void PlayEffectAnimation<T>(object _dreamEffectParameters, float TweenDuration = 0, AnimationFinishedCallback callback = null) where T : ImageEffectImplementation, new()
    {
      var effect = RetrieveEffect<T>();
      effect.PlayAnimation(_dreamEffectParameters, TweenDuration, callback);
    }

    public bool IsEffectSupported<T>() where T : ImageEffectImplementation, new()
    {
      var effect = RetrieveEffect<T>();
      return effect.CheckSupport();
    }

    internal bool IsEffectSupportedByQuality<T>(QualityManager.QualityLevel quality) where T : ImageEffectImplementation, new()
    {
      var effect = RetrieveEffect<T>();
      return effect.CheckSupport() && effect.IsSupported(quality);
    }

    /// <summary>
    /// A new effect can change the supported count, so every target is re-evaluated against the
    /// current quality right after creation.
    /// </summary>
    private T RetrieveEffect<T>() where T : ImageEffectImplementation, new()
    {
      Type type = typeof(T);
      // Keyed by the exact type T, so a subclass gets its own instance.
      if (imageEffects.ContainsKey(type))
      {
        return imageEffects[type] as T;
      }

      T effect = new T();
      imageEffects.Add(type, effect);
      effect.Init();
      UpdateTargets(Application.QualityManager.CurrentQuality);
      return effect;
    }

    public override void Init()
    {
      this.imageEffects = new Dictionary<Type, ImageEffectImplementation>();

      var anti = RetrieveEffect<AntiAlias>();
      anti.Enabled = true;
      this.SetComponentBehaviours(this);
      base.Init();
    }

    public override void OnGameContextChanged(GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
    {
      // empty list to prevent multiple instances of IEP
      this.imageEffects.Clear();

      //Set again as anti-aliasing should not be cleared
      var anti = RetrieveEffect<AntiAlias>();
      // After the clear, anti-aliasing is the only effect, and creating it again recomputes the
      // supported count.
      anti.Enabled = true;
    }

    public override void OnSceneChange(SceneChange.SceneChangeRequest request)
    {
      // Targets must register again after the scene loads.
      targets.Clear();
    }

    public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
    {
      this.SetComponentBehaviours(this);
    }

    public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
    {
      base.OnConfigChanged(oldConfig, newConfig);
      // Only a quality change affects which targets stay enabled.
      if (oldConfig.Quality != newConfig.Quality)
      {
        UpdateTargets(newConfig.Quality);
      }
    }

    private void UpdateTargets(QualityManager.QualityLevel quality)
    {
      // Recounted from scratch on each call.
      _supportedEffects = 0;
      foreach (var imageEffect in imageEffects.Values)
      {
        if (imageEffect.IsSupported(quality))
        {
          _supportedEffects++;
        }
      }

      foreach (var target in targets)
      {
        // With no supported effect, every target is disabled whatever its interest.
        if (_supportedEffects == 0)
        {
          target.enabled = false;
        }
        else
        {
          target.enabled = target.IsInterestedInEffects(imageEffects.Values);
        }
      }
    }

    internal void RegisterTarget(ImageEffects target)
    {
      targets.Add(target);
      if (imageEffects != null)
      {
        // Uses the same rule as UpdateTargets for a single target; before Init the target's
        // enabled flag is left unchanged.
        target.enabled = _supportedEffects > 0 && target.IsInterestedInEffects(imageEffects.Values);
      }
    }

    internal void DeregisterTarget(ImageEffects imageEffects)
    {
      if (targets.Contains(imageEffects))
      {
        targets.Remove(imageEffects);
      }
    }
  }
}

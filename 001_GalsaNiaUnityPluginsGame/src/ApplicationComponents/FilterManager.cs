/*
 * Turns scene objects on or off for each camera shot according to three kinds of tag. A ShotTag
 * uses its default state, inverted when its tag is among the shot's special-case tags or equals
 * the current aspect ratio. A QualityTag must support the current quality, and an
 * AspectRatioFilter must support the aspect ratio. FilterScene merges all three into a FilterMap,
 * applies it recursively to children and keeps the map for IsValid. It runs again on every shot
 * change, and on a quality change once a shot is known.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
  [RequireApplicationComponent(typeof (Config))]
  public class FilterManager : AbstractApplicationComponent
  {
    #region Sub-Classes

    protected class FilterState
    {
      /// <summary>
      /// All three start true, so a criterion no tag component checks never excludes the object.
      /// </summary>
      public bool ShotValid = true;
      public bool QualityValid = true;
      public bool AspectRatioValid = true;
    }

    /// <summary>
    /// Each setter creates the entry on first use; an object checked by only one tag kind keeps the
    /// other two flags true.
    /// </summary>
    protected class FilterMap : Dictionary<GameObject, FilterState>
    {
      public void SetQualityValid(GameObject go, bool valid)
      {
        if(!ContainsKey(go))
        {
          Add(go, new FilterState());
        }

        this[go].QualityValid = valid;
      }

      public void SetShotValid(GameObject go, bool valid)
      {
        if (!ContainsKey(go))
        {
          Add(go, new FilterState());
        }

        this[go].ShotValid = valid;
      }

      public void SetARValid(GameObject go, bool valid)
      {
        if (!ContainsKey(go))
        {
          Add(go, new FilterState());
        }

        this[go].AspectRatioValid = valid;
      }

      /// <summary>
      /// Excluded and Included split the keys, so each object is in exactly one of them.
      /// </summary>
      public IEnumerable<GameObject> Excluded
      {
        get
        {
          foreach (var go in Keys)
          {
            var state = this[go];
            if (!state.QualityValid || !state.ShotValid || !state.AspectRatioValid)
            {
              yield return go;
            }
          }
        }
      }

      public IEnumerable<GameObject> Included
      {
        get
        {
          foreach (var go in Keys)
          {
            var state = this[go];
            if (state.QualityValid && state.ShotValid && state.AspectRatioValid)
            {
              yield return go;
            }
          }
        }
      }
    }
    #endregion Sub-Classes


    #region Fields
    private QualityManager.QualityLevel _currentQuality;
    private ShotIdentifier _currentShot;

    /// <summary>
    /// Null until a shot with an identifier arrives; until then IsValid treats every object as
    /// valid.
    /// </summary>
    private FilterMap _currentFilter;
    #endregion Fields

    public FilterManager(AbstractGameApplication application)
      : base(application)
    {
    }


    public override void Init()
    {
      _currentQuality = Application.Config.Data.Quality;
      base.Init();
    }

    public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
    {
      base.OnConfigChanged(oldConfig, newConfig);

      // Compared against the stored quality, not oldConfig.
      if (newConfig.Quality != _currentQuality)
      {
        _currentQuality = newConfig.Quality;
        if (_currentShot != null)
        {
          // With no known shot, the new quality takes effect at the next shot change.
          _currentFilter = FilterScene(_currentShot.specialCaseTags);
        }
      }
    }

    public override void OnShotChanged(SceneCamera newShot)
    {
      base.OnShotChanged(newShot);

      // A shot without an identifier clears _currentShot but keeps the previous filter applied.
      _currentShot = newShot.Identifier;
      if (_currentShot != null)
      {
        _currentFilter = FilterScene(_currentShot.specialCaseTags);
      }
    }

    private void FilterByShotTag(List<string> speciaCaseTags, FilterMap toFilter)
    {
      foreach (var obj in UnityEngine.Object.FindObjectsOfType(typeof(ShotTag)))
      {
        var shotTag = (ShotTag)obj;
        // valid if enabled by default
        bool isValid = shotTag.Default == ShotTag.DefaultState.Enabled;

        // An empty tag never inverts. For example, Default Disabled with tag "night" becomes valid
        // when the shot's tags include "night".
        if (shotTag.Tag != "" && speciaCaseTags.Contains(shotTag.Tag))
        {
          // invert dude!
          isValid = !isValid;
        }

        toFilter.SetShotValid(shotTag.gameObject, isValid);
      }
    }

    protected virtual void FilterByQualityTag(QualityManager.QualityLevel quality, FilterMap toFilter)
    {
      foreach (var obj in UnityEngine.Object.FindObjectsOfType(typeof (QualityTag)))
      {
        var component = (QualityTag) obj;
        toFilter.SetQualityValid(component.gameObject, component.IsSupported(quality));
      }
    }

    private void FilterByAspectRatio(string currentAR, FilterMap toFilter)
    {
      foreach (var obj in UnityEngine.Object.FindObjectsOfType(typeof(AspectRatioFilter)))
      {
        var component = (AspectRatioFilter)obj;
        toFilter.SetARValid(component.gameObject, component.IsSupported(currentAR));
      }
    }

    private FilterMap FilterScene(List<string> speciaCaseTags)
    {
      string currentAR = Application.Config.GetCurrentAspectRatio();

      // Copied so that adding the aspect ratio does not change the shot's own list, which lets
      // ShotTags match on the aspect-ratio string.
      List<string> tags = speciaCaseTags.ToList();
      tags.Add(currentAR);

      var toFilter = new FilterMap();
      FilterByShotTag(tags, toFilter);
      FilterByQualityTag(_currentQuality, toFilter);
      FilterByAspectRatio(currentAR, toFilter);

      // Exclusions run second, so an included object nested under an excluded one ends up disabled
      // by the parent's recursion, unless the identifier check in SetEnabled stops it.
      foreach (var go in toFilter.Included)
      {
        SetEnabled(go, true);
      }
      foreach (var go in toFilter.Excluded)
      {
        SetEnabled(go, false);
      }

      return toFilter;
    }

    private void SetEnabled(GameObject go, bool enabled)
    {
      SceneObjectIdentifier si = GetSceneObjectIdentifier(go);
      // If the nearest identifier on the object or an ancestor disagrees with the requested state,
      // the whole subtree is left alone. For example, an identifier with IsEnabled false stays off
      // even when the filter includes it.
      if (si != null && si.IsEnabled != enabled) return; // keep manual setting for identified objects

      var components = go.GetComponents(typeof(Component));
      foreach (var component in components)
      {
        // The tag components themselves are never toggled.
        if (component is ShotTag || component is QualityTag)
        {
          // no changes
          continue;
        }
        // These are separate checks, not else-if, so a component matching several types is set
        // once per match.
        if (component is Behaviour)
        {
          (component as Behaviour).enabled = enabled;
        }
        if (component is Renderer)
        {
          (component as Renderer).enabled = enabled;
        }
        if (component is ParticleEmitter)
        {
          (component as ParticleEmitter).enabled = enabled;
        }
        if (component is Collider)
        {
          (component as Collider).enabled = enabled;
        }
        if (component is Projector)
        {
          (component as Projector).enabled = enabled;
        }
      }
      foreach (Transform child in go.transform)
      {
        SetEnabled(child.gameObject, enabled);
      }
    }

    internal bool IsValid(GameObject obj)
    {
      // Objects missing from the latest map, such as children reached only through recursion,
      // count as valid.
      if(_currentFilter != null && _currentFilter.ContainsKey(obj))
      {
        var state = _currentFilter[obj];
        return state.QualityValid && state.ShotValid && state.AspectRatioValid;
      }
      return true;
    }

    private SceneObjectIdentifier GetSceneObjectIdentifier(GameObject go)
    {
      // Searches the object first, then each ancestor up to the root; returns null if none has an
      // identifier.
      if (go.GetComponent<SceneObjectIdentifier>() != null)
      {
        return go.GetComponent<SceneObjectIdentifier>();
      }

      if (go.transform.parent != null)
      {
        return GetSceneObjectIdentifier(go.transform.parent.gameObject);
      }

      return null;
    }
  }
}

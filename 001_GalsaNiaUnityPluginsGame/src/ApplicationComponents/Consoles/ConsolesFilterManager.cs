/*
 * For a fixed list of scenes, forces a chosen quality level into quality-tag filtering, whatever
 * quality the configuration holds. Init registers Low for each listed scene name.
 * FilterByQualityTag looks up the loaded level name on every call and passes either the override
 * or the configured quality to the base filter. Shot and aspect-ratio filtering are not changed.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
  public class ConsolesFilterManager : FilterManager
  {
    /// <summary>
    /// Keyed by the scene name that loadedLevelName reports.
    /// </summary>
    private Dictionary<string, QualityManager.QualityLevel> _overrides;

    public ConsolesFilterManager(AbstractGameApplication application)
      : base(application)
    {
      _overrides = new Dictionary<string, QualityManager.QualityLevel>();
    }

    public override void Init()
    {
      base.Init();

      // Registered after base.Init; every entry here forces Low.
      AddOverride("scenes_e02c01_isle_street", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e03c02_city_streetcutified", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e04c01_isle_street", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e04c02_isle_observatory", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e04c02_isle_streetcutified", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e04c02_mary_interior", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e04c03_isle__observatory", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_overview", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_square", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wood01", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wood02", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wood03", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wood04", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wooddeep", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wooddeeper", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_wooddig", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_woodheart", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c01_village_woodtrap", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c02_castle_courtyard", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c02_village_square", QualityManager.QualityLevel.Low);
      AddOverride("scenes_e05c02_village_woodtrap", QualityManager.QualityLevel.Low);
    }

    /// <summary>
    /// Dictionary.Add throws if the same scene id is added twice, so each scene can hold only one
    /// override.
    /// </summary>
    public void AddOverride(string sceneId, QualityManager.QualityLevel quality)
    {
      _overrides.Add(sceneId, quality);
    }

    protected override void FilterByQualityTag(QualityManager.QualityLevel quality, FilterMap toFilter)
    {
      QualityManager.QualityLevel targetQuality;
      // The lookup runs on each filter pass. For example, in "scenes_e05c01_village_square"
      // quality tags are judged as Low even when the configuration says High.
      if (_overrides.TryGetValue(UnityEngine.Application.loadedLevelName, out targetQuality))
      {
        base.FilterByQualityTag(targetQuality, toFilter);
      }
      else
      {
        base.FilterByQualityTag(quality, toFilter);        
      }
    }
  }
}

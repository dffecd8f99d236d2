/*
 * Captures and restores the global fog settings. CopyCurrent snapshots RenderSettings into a
 * FogOverride, Apply writes it back, and FogOverrideBehaviour hands out its serialized FogOverride
 * as an override.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides
{
	[System.Serializable]
	public class FogOverride
	{
		public bool Fog;
		public Color Color;
		public float MinDistance;
		public float MaxDistance;
				
		/// <summary>
		/// Private, so Unity does not serialize it; instances set up in the inspector keep Linear,
		/// and only CopyCurrent carries the scene's mode.
		/// </summary>
		FogMode _fogMode = FogMode.Linear;

		public static FogOverride CopyCurrent()
		{
			return new FogOverride()
			{
				Fog = RenderSettings.fog,
				_fogMode = RenderSettings.fogMode,
				Color = RenderSettings.fogColor,
				MinDistance = RenderSettings.fogStartDistance,
				MaxDistance = RenderSettings.fogEndDistance
			};
		}

		public void Apply()
		{
			RenderSettings.fog = Fog;
			RenderSettings.fogMode = _fogMode;
			RenderSettings.fogColor = Color;
			RenderSettings.fogStartDistance = MinDistance;
			RenderSettings.fogEndDistance = MaxDistance;
		}
	}
	
	[AddComponentMenu("Brightforge/Overrides/Fog")]
	public class FogOverrideBehaviour : OverrideBehaviour, IOverrideProvider<FogOverride> {
		
		public FogOverride Data;

		public FogOverride GetOverride()
		{
			return Data;
		}
	}
}

/*
 * A fog variant that only asks for basic fog in the gathered image effect requirements, and leaves
 * initialization and per-frame rendering empty.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
	
	internal class LowQualityFog : GlobalFog
	{
		public override void Init ()
		{
		
		}

		public override void GatherRequirements (QualityManager.QualityLevel quality, ImageEffectRequirement req)
		{
			req.BasicFog = true;
		}

		public override void OnRenderImage (RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam)
		{

		}
	}
}

/*
 * Tints the image by scene depth using the fog colour and the start and end distances from
 * RenderSettings, through a material built in Init from the named shader. The fog settings are
 * read on every render, so changes to RenderSettings show on the next frame.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX {
	/// <summary>
	/// Height-independent fog over the whole image, drawn from the depth texture with the scene's
	/// fog settings.
	/// </summary>
	internal class GlobalFog : ImageEffectImplementation
	{
		private Material _fogMaterial;

		public GlobalFog()
			: base(false)
		{
			Requirement.Depth = true;
		}

		public override void Init ()
		{
			base.Init();
			_fogMaterial = CheckShaderAndCreateMaterial(FindAndCheckShader("Hidden/KA/GlobalFog"), _fogMaterial);
		}

		public override void OnRenderImage (RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam)
		{
			// When no material exists, the image is copied unchanged so the camera still shows a
			// picture.
			if (_fogMaterial == null) {
				UnityEngine.Graphics.Blit(source, destination);
				return;
			}
			_fogMaterial.SetColor("_FogColor", RenderSettings.fogColor);
			_fogMaterial.SetFloat("_FogStart", RenderSettings.fogStartDistance);
			_fogMaterial.SetFloat("_FogEnd", RenderSettings.fogEndDistance);
			UnityEngine.Graphics.Blit(source, destination, _fogMaterial);
		}
	}
}

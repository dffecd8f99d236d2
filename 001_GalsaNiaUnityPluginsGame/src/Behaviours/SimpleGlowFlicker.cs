/*
 * Flickers the alpha of the material's _ColorA between minIntensity and maxIntensity using Perlin
 * noise over time. The noise is offset by the position's x + z, so objects in different places
 * flicker out of step; noise 0.5 gives 1.0 with the defaults.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(Renderer))]
	public class SimpleGlowFlicker : MonoBehaviour
	{
		public float minIntensity = 0.9f;
		public float maxIntensity = 1.1f;
		public float flickerSpeed = 1;
		
		public void Update ()
		{
			Color color = renderer.material.GetColor("_ColorA");
			float intensity = Mathf.PerlinNoise(transform.position.x + transform.position.z, Time.time * flickerSpeed) * (maxIntensity - minIntensity) + minIntensity;
			renderer.material.SetColor("_ColorA", new Color(color.r, color.g, color.b, intensity));
		}
	}
}

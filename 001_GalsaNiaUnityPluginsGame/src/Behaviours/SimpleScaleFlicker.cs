/*
 * Sets a uniform scale from Perlin noise over time, offset by the position's x + z; noise 0.5
 * gives 1.2 with the defaults.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class SimpleScaleFlicker : MonoBehaviour
	{
		public float minScale = 0.8f;
		public float maxScale = 1.6f;
		public float flickerSpeed = 1;

		public void Update ()
		{
			float scale = Mathf.PerlinNoise(transform.position.x + transform.position.z, Time.time * flickerSpeed) * (maxScale - minScale) + minScale;
			transform.localScale = new Vector3(scale, scale, scale);
		}
	}
}

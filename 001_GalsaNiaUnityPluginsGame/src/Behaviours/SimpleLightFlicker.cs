/*
 * Each frame sets the light's intensity from Perlin noise sampled along time, mapped between
 * minIntensity and maxIntensity. flickerSpeed scales how fast the noise is sampled.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [RequireComponent(typeof(Light))]
    public class SimpleLightFlicker : MonoBehaviour
    {
        public float minIntensity = 0.9f;
        public float maxIntensity = 1.1f;
        public float flickerSpeed = 1;

        public void Update()
        {
            light.intensity = Mathf.PerlinNoise(0, Time.time * flickerSpeed) * (maxIntensity - minIntensity) + minIntensity;
        }
    }
}

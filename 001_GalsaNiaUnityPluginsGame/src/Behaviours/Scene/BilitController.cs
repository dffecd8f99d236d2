/*
 * Each frame builds a flicker value from three octaves of Perlin noise sampled at Time.time *
 * Speed, with each octave shifted to centre on zero. It writes the value, offset and scaled, into
 * _Blend on child materials that use the listed shaders, and into the intensity of every Light
 * under LightSource.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Scene
{
    [AddComponentMenu("GalsaNia/Scene/Bilit")]
    internal class BilitController : MonoBehaviour
    {
        public float Socket;
        public float Speed = 1f;
        public float Intensity = 1f;
        public float LightSocket;
        public float LightIntensity = 1f;
        public GameObject LightSource;

        List<string> ShaderNames = new List<string>()
        {
            "KA/Bilit Cutout Shadows",
            "KA/Bilit Additive Cutout Shadows"
        };

        public void Update()
        {
            // Create source flickering expression
            float at = Time.time * Speed;
            float t = 0;
            t += 0.5f * Mathf.PerlinNoise(at, 0f) - 0.25f;
            t += 0.30f * Mathf.PerlinNoise(at * 2f, 0f) - 0.15f;
            // Each offset is half its term's weight, so t stays around -0.5..0.5; with Socket 0.5
            // and Intensity 1, _Blend then spans about 0..1.
            t += 0.2f * Mathf.PerlinNoise(at * 4f, 0f) - 0.1f;

            // Create scale
            float scale = Mathf.Clamp01(Socket + Intensity * t);

            foreach (MeshRenderer mr in GetComponentsInChildren(typeof(MeshRenderer)).Cast<MeshRenderer>())
            {
                // sharedMaterial is written, so every renderer that uses the same material changes
                // with it.
                Material material = mr.sharedMaterial;

                if (material != null && ShaderNames.Contains(material.shader.name))
                {
                    material.SetFloat("_Blend", Mathf.Clamp01(scale));
                }
            }

            if (LightSource != null)
            {
                foreach (Light light in LightSource.GetComponentsInChildren(typeof(Light)).Cast<Light>())
                {
                    // Light intensity uses the unclamped t, so it can go below LightSocket.
                    light.light.intensity = LightSocket + LightIntensity * t;
                }
            }
        }
    }


}

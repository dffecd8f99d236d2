/*
 * Debug panel page with two buttons that swap scene meshes between a dynamic-lit and a prelit
 * background shader.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	internal class BackgroundShaderDebugMode : DebugMode
	{
		private static readonly string DYNAMIC = "KA Scene/Bilit Cutout SoftEdge Shadow";
		private static readonly string PRELIT = "KA Scene/Prelit Cutout Soft Edge";
		
		public override string Name {
			get {
				return "Background Shader";
			}
		}

		public override string Description {
			get {
				return "Switch the background shaders between dynamic lights and prelit.";
			}
		}

		public BackgroundShaderDebugMode(DebugView view)
			: base(view)
		{
		}
		
		public override void Update ()
		{
		}
		
		public override void PrintContent ()
		{
			if (View.Application != null)
			{
				if (GUILayout.Button("Dynamic Lighting"))
				{
					SwitchShaderTo(DYNAMIC);
				}
				
				if (GUILayout.Button("Prelit"))
				{
					SwitchShaderTo(PRELIT);
				}
			}
		}
		
		/// <summary>
		/// Applies the named shader only to renderers whose shared material currently uses one of
		/// the two known shaders, skipping renderers without a material or shader. Reading material
		/// gives each such renderer its own material instance, so the shared material itself is
		/// left as it was.
		/// </summary>
		private void SwitchShaderTo(string shaderName)
		{
			Shader shader = Shader.Find(shaderName);
			
			MeshRenderer[] meshRenderers = UnityEngine.Object.FindObjectsOfType<MeshRenderer>();
			
			foreach (MeshRenderer mr in meshRenderers)
			{
				if (mr.sharedMaterial == null || mr.sharedMaterial.shader == null)
					continue;
				
				string name = mr.sharedMaterial.shader.name;
				
				if (name == DYNAMIC || name == PRELIT)
				{
					// NOTE: This will destroy the batching...
					mr.material.shader = shader;
				}
			}
		}
	}
}

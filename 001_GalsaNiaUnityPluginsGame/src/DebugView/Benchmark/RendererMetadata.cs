/*
 * Records how a renderer is set up: a status value plus the materials it references.
 */
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class RendererMetadata
	{
		public RendererStatus Status { get; set; }
		
		private List<MaterialMetadata> _referencedMaterials = new List<MaterialMetadata>();

		public List<MaterialMetadata> ReferencedMaterials { 
			get { return _referencedMaterials; }
		}

		/// <summary>
		/// Null arguments are ignored, so the list holds only non-null entries.
		/// </summary>
		internal void AddMaterialReference(MaterialMetadata materialMetadata)
		{
			if (materialMetadata == null)
			{
				return;
			}
			_referencedMaterials.Add(materialMetadata);
		}

		public enum RendererStatus
		{
			NO_RENDERER,
			NO_MATERIAL,
			MULTIPLE_MATERIALS,
			SINGLE_MATERIAL
		}
	}
}

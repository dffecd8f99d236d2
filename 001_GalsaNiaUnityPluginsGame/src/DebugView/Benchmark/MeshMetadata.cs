/*
 * Describes one mesh: its vertex and submesh counts, names, readability and renderer details.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class MeshMetadata : IComparable<MeshMetadata>
	{
		public int Vertices { get; set; }

		public string MeshName { get; set; }

		public string ObjectName { get; set; }

		public int Submeshes { get; set; }

		/// <summary>
		/// Gives descending order by vertex count: 500 sorts before 120 because 120 - 500 is
		/// negative.
		/// </summary>
		public int CompareTo(MeshMetadata other)
		{
			return other.Vertices - Vertices;
		}

		public bool IsReadable { get; set; }

		public RendererMetadata RendererMetadata { get; set; }
	}
}

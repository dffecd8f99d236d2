/*
 * Holds the name of a material; RendererMetadata keeps a list of these.
 */
namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class MaterialMetadata
	{
		public string Name { get; set; }
	}
}

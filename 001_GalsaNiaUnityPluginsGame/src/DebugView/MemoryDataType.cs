/*
 * Internal categories for grouping memory data by asset or object kind, with Other as the
 * catch-all.
 */
namespace GalsaNia.UnityPlugins.Game.DebugView
{
	internal enum MemoryDataType
	{			
		AnimationReference,
		Animation,
		RenderTexture,
		Texture,
		AudioManager,
		Audio,
		Mesh,
		Materials,
		Shader,
		AssetBundle,
		Script,
		GameObject,
		Components,
		ScriptableObject,
		Other
	}
}

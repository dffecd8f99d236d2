using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
/// <summary>
/// A path step that jumps directly; its distance is measured to whichever end is nearer.
/// </summary>
public class TeleportNode : IPathNode
{
	public Vector3 FromPosition;
	public Vector3 ToPosition;
	
	public TeleportNode(Vector3 from, Vector3 to)
	{
		FromPosition = from;
		ToPosition = to;
	}

	public float Distance(Vector3 pos)
	{
		var fromA = Vector3.Distance(pos,FromPosition);
		var fromB = Vector3.Distance(pos,ToPosition);
		return Mathf.Min(fromA,fromB);
	}

	#region IPathNode implementation

	public Vector3 TargetPosition {
		get {
			return ToPosition;
		}
	}

	#endregion

}
}

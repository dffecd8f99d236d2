using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
/// <summary>
/// A plain path point; its distance is the straight-line distance to it.
/// </summary>
public class WalkNode : IPathNode
{
	public Vector3 Position;

	public WalkNode(Vector3 pos)
	{
		Position = pos;
	}

	public float Distance(Vector3 pos)
	{
		return Vector3.Distance (pos,Position);
	}

	#region IPathNode implementation

	public Vector3 TargetPosition {
		get {
			return Position;
		}
	}

	#endregion

}
}

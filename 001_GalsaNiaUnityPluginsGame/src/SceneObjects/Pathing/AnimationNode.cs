using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
/// <summary>
/// A path step played as an animation, from its start pose (t=0) to its end (t=1).
/// </summary>
public class AnimationNode : IPathNode
{
	public AnimationClip Clip;
	public AnimationReference Reference;

	public AnimationNode(AnimationClip clip, AnimationReference reference)
	{
		Clip = clip;
		Reference = reference;
	}

	/// <summary>
	/// Uses the nearer of the two ends so that the node can be matched from either side.
	/// </summary>
	public float Distance(Vector3 pos)
	{
		var fromAnimo = Vector3.Distance(pos,AnimoPosition);
		var fromTarget = Vector3.Distance(pos,TargetPosition);
		return Mathf.Min(fromAnimo,fromTarget);
	}

	public Vector3 AnimoPosition
	{
		get { return Reference.GetNormalizedReferencePosition (0f);}
	}

	public Quaternion AnimoRotation
	{
		get { return Reference.GetNormalizedReferenceRotation (0f);}
	}

	#region IPathNode implementation

	public Vector3 TargetPosition
	{
		get
		{
			return Reference.GetNormalizedReferencePosition (1f);
		}
	}

	#endregion

}
}

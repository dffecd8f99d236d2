/*
 * Path node exposing its target position and a distance measure to a given point.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
	public interface IPathNode
	{
		float			Distance(Vector3 pos);

		Vector3			TargetPosition		{ get; }

	}
}
